using ProtoBuf;
using Alrenex.Talvivex.Common.IPC.Contracts;

namespace Alrenex.Talvivex.Connector.CSV.IPC.Contracts.TopicRequests
{
    /// <summary>
    /// Export specific topics to JSON. If the <see cref="TopicIds"/> is empty, or null, then all 
    /// topics are exported.
    /// </summary>
    [ProtoContract]
    public class ExportTopicJsonRequest
    {
        /// <summary>
        /// Null and an empty array both mean every topic is exported.
        /// </summary>
        [ProtoMember(1)]
        public int[] TopicIds { get; set; }
    }


    /// <summary>
    /// Holds the exported topics as one JSON text.
    /// </summary>
    [ProtoContract]
    public class ExportTopicJsonResponse
    {
        [ProtoMember(1)]
        public string Json { get; set; }
    }
}
