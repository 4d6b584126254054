using ProtoBuf;
using System.Collections.Generic;

namespace Alrenex.Talvivex.Common.IPC.Contracts.DataTerminalRequests
{
    /// <summary>
    /// Request to retrieve a collection of data topics.
    /// </summary>
    [ProtoContract]
    public class GetTagsRequest
    {
        /// <summary>
        /// Target 1, operation 4 returns topics with their data points for the listed topic
        /// identifiers.
        /// </summary>
        public static RpcRoute CreateRoute() => Common.CreateRoute(
            targetId: Common.TargetIdDataTerminal, 
            operationId: Common.DataTerminalOpIdGetTags);

        /// <summary>
        /// Gets or sets a collection of topic identifiers.
        /// </summary>
        [ProtoMember(1)]
        public List<int> topicIds { get; set; }
    }
}
