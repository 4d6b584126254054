using ProtoBuf;
using Alrenex.Talvivex.Common.IPC.Contracts;
using System.Collections.Generic;

namespace Alrenex.Talvivex.Connector.CSV.IPC.Contracts.TopicRequests
{
    /// <summary>
    /// Import topics from JSON. Optional filter can be used to specify set of TopicIds for the
    /// subset of topics to import. If filter is empty or has not been provided, then all topics
    /// will be imported.
    /// </summary>
    [ProtoContract]
    public class ImportTopicJsonRequest
    {
        /// <summary>
        /// Topics are read from this JSON text.
        /// </summary>
        [ProtoMember(1)]
        public string Json { get; set; }

        /// <summary>
        /// Null or empty means all topics in the JSON are imported.
        /// </summary>
        [ProtoMember(2)]
        public List<int> TopicIdFilter { get; set; }
    }

    [ProtoContract]
    public class ImportTopicJsonResponse
    {
        /// <summary>
        /// Holds the topics produced by the import.
        /// </summary>
        [ProtoMember(1)]
        public List<Topic> Topics { get; set; }
    }
}
