using ProtoBuf;

namespace Alrenex.Talvivex.Common.IPC.Contracts.DataTerminalRequests
{
    /// <summary>
    /// Request to retrieve a single data topic.
    /// </summary>
    [ProtoContract]
    public class GetTopicRequest
    {
        /// <summary>
        /// Route targetId
        /// </summary>
        public static RpcRoute CreateRoute() => Common.CreateRoute(
            targetId: Common.TargetIdDataTerminal,
            operationId: Common.DataTerminalOpIdGetTopic);

        /// <summary>
        /// Gets or sets the topic identifier.
        /// </summary>
        [ProtoMember(1)]
        public int TopicId;
    }
}
