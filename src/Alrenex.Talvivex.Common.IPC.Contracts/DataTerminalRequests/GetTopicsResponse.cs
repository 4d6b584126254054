using ProtoBuf;

namespace Alrenex.Talvivex.Common.IPC.Contracts.DataTerminalRequests
{
    /// <summary>
    /// Response containing a collection of data topics.
    /// </summary>
    [ProtoContract]
    public class GetTopicsResponse
    {
        /// <summary>
        /// Route targetId
        /// </summary>
        public static RpcRoute CreateRoute() => Common.CreateRoute(
            targetId: Common.TargetIdDataTerminal,
            operationId: Common.DataTerminalOpIdGetTopics);

        /// <summary>
        /// Gets or sets the topics.
        /// </summary>
        [ProtoMember(1)]
        public DataTopicCollection Topics { get; set; }
    }
}
