using ProtoBuf;

namespace Alrenex.Talvivex.Common.IPC.Contracts.DataTerminalRequests
{
    /// <summary>
    /// Response containing a count of data topics.
    /// </summary>
    [ProtoContract]
    public class GetTopicCountResponse
    {
        /// <summary>
        /// Route targetId
        /// </summary>
        public static RpcRoute CreateRoute() => Common.CreateRoute(
            targetId: 1,
            operationId: 2);

        /// <summary>
        /// Gets or sets the topic count.
        /// </summary>
        [ProtoMember(1)]
        public int TopicCount { get; set; }
    }
}
