using System.Collections.Generic;
using ProtoBuf;

namespace Alrenex.Talvivex.Common.IPC.Contracts.DataTerminalRequests
{
    /// <summary>
    /// Request to retrieve a collection of data topics.
    /// </summary>
    [ProtoContract]
    public class GetTopicsRequest
    {
        /// <summary>
        /// Route targetId
        /// </summary>
        public static RpcRoute CreateRoute() => Common.CreateRoute(
            targetId: Common.TargetIdDataTerminal,
            operationId: Common.DataTerminalOpIdGetTopics);

        /// <summary>
        /// Gets or sets the access filter.
        /// </summary>
        [ProtoMember(1)]
        public DataTopicAccessFilterType AccessFilter;

        /// <summary>
        /// Gets or sets the topic filter.
        /// </summary>
        [ProtoMember(2)]
        public List<int> TopicIdFilter;
    }
}
