using System;
using ProtoBuf;

namespace Alrenex.Talvivex.Common.IPC.Contracts.DataSourceRequests
{
    /// <summary>
    /// Class representing a response to a request to unubscribe a specific subscription in the IPC domain.
    /// </summary>
    [ProtoContract]
    public class UnsubscribeSubscriptionResponse
    {
        /// <summary>
        /// ID to route the correct recipient.
        /// </summary>
        public static RpcRoute CreateRoute() => Common.CreateRoute(Common.TargetIdDataSource, Common.DataSourceOpIdUnsubscribeSubscription);

        /// <summary>
        /// Gets or sets the subscription identifier.
        /// </summary>
        [ProtoMember(1)]
        public Guid subscriptionId { get; set; }
    }
}
