using ProtoBuf;

namespace Alrenex.Talvivex.Common.IPC.Contracts.DataSubscriberRequests {
    /// <summary>
    /// Class representing a subscriber keep alive indication. If true otherwise no indication.
    /// </summary>
    [ProtoContract]
    public class OnKeepAliveRequest {
        /// <summary>
        /// ID to route the correct recipient.
        /// </summary>
        public static RpcRoute CreateRoute() => Common.CreateRoute(Common.TargetIdDataSubscriber, Common.DataSubscriberOpIdOnKeepAlive);
    }
}
