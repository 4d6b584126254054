using System;
using ProtoBuf;

namespace Alrenex.Talvivex.Common.IPC.Contracts.DataSourceRequests
{
    /// <summary>
    /// Class representing a request to unubscribe a specific subscription in the IPC domain.
    /// </summary>
    [ProtoContract]
    public class UnsubscribeSubscriptionRequest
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

        /// <summary>
        /// Gets or sets the trace parent identifier for tracing purposes.
        /// </summary>
        [ProtoMember(2)]
        public string TraceParentId { get; set; }

        /// <summary>
        /// Gets or sets the trace state for tracing purposes.
        /// </summary>
        [ProtoMember(3)]
        public string TraceState { get; set; }
    }
}
