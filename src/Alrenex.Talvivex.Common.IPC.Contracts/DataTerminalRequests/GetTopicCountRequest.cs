using ProtoBuf;

namespace Alrenex.Talvivex.Common.IPC.Contracts.DataTerminalRequests
{
    /// <summary>
    /// Request to retrieve a count of data topics.
    /// </summary>
    [ProtoContract]
    public class GetTopicCountRequest
    {
        /// <summary>
        /// Route targetId
        /// </summary>
        public static RpcRoute CreateRoute() => Common.CreateRoute(
            targetId: 1,
            operationId: 2);

        /// <summary>
        /// Gets or sets the access filter.
        /// </summary>
        [ProtoMember(1)]
        public DataTopicAccessFilterType AccessFilter;
    }
}
