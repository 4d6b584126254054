using ProtoBuf;

namespace Alrenex.Talvivex.Common.IPC.Contracts.DataTerminalRequests
{
    /// <summary>
    /// Response containing data topics with their data points.
    /// </summary>
    [ProtoContract]
    public class GetTagsResponse
    {
        /// <summary>
        /// Uses the same route as GetTagsRequest, target 1, operation 4, to answer it.
        /// </summary>
        public static RpcRoute CreateRoute() => Common.CreateRoute(
            targetId: Common.TargetIdDataTerminal, 
            operationId: Common.DataTerminalOpIdGetTags);

        /// <summary>
        /// Gets or sets the topics including their data points.
        /// </summary>
        [ProtoMember(1)]
        public DataTopicCollection TopicsWithDataPoints { get; set; }
    }
}
