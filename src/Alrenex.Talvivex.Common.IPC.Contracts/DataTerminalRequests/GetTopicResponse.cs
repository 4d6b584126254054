using ProtoBuf;

namespace Alrenex.Talvivex.Common.IPC.Contracts.DataTerminalRequests
{
    /// <summary>
    /// Response containing a single data topic.
    /// </summary>
    [ProtoContract]
    public class GetTopicResponse
    {
        /// <summary>
        /// Route targetId
        /// </summary>
        public static RpcRoute CreateRoute() => Common.CreateRoute(
            targetId: Common.TargetIdDataTerminal,
            operationId: Common.DataTerminalOpIdGetTopic);

        /// <summary>
        /// Gets or sets the topic.
        /// </summary>
        [ProtoMember(1)]
        public DataTopic Topic { get; set; }
    }
}
