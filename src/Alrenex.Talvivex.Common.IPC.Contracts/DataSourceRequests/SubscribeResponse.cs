using ProtoBuf;

namespace Alrenex.Talvivex.Common.IPC.Contracts.DataSourceRequests {
    /// <summary>
    /// Class representing a subscription response in the IPC domain response domain.
    /// </summary>
    [ProtoContract]
    public class SubscribeResponse {
        /// <summary>
        /// ID to route the correct recipient.
        /// </summary>
        public static RpcRoute CreateRoute() => Common.CreateRoute(Common.TargetIdDataSource, Common.DataSourceOpIdSubscribe);

        /// <summary>
        /// Gets or sets the subscription confirmation.
        /// </summary>
        [ProtoMember(1)]
        public DataSubscription subscription { get; set; }
    }
}
