using System;
using ProtoBuf;

namespace Alrenex.Talvivex.Common.IPC.Contracts.DataSourceRequests
{
    /// <summary>
    /// Class representing a response to a request to unsubscribe all subscriptions of a specific subscriber in the IPC domain.
    /// </summary>
    [ProtoContract]
    public class UnsubscribeSubscriberResponse
    {
        /// <summary>
        /// ID to route the correct recipient.
        /// </summary>
        public static RpcRoute CreateRoute() => Common.CreateRoute(Common.TargetIdDataSource, Common.DataSourceOpIdUnsubscribeSubscriber);

        /// <summary>
        /// Gets or sets the subscriber identifier.
        /// </summary>
        [ProtoMember(1)]
        public Guid subscriberId { get; set; }
    }
}
