using System;
using ProtoBuf;
using ProtoBuf.Meta;

namespace Alrenex.Talvivex.Common.IPC.Contracts.DataSourceRequests
{
    /// <summary>
    /// Class representing a request to originate an subscription activation in the IPC domain.
    /// </summary>
    [ProtoContract]
    public class ActivateSubscriptionRequest {
        /// <summary>
        /// ID to route the correct recipient.
        /// </summary>
        public static RpcRoute CreateRoute() => Common.CreateRoute(Common.TargetIdDataSource, Common.DataSourceOpIdActivateSubscription);

        /// <summary>
        /// Gets or sets the subscription identifier.
        /// </summary>
        [ProtoMember(1)]
        public Guid SubscriptionId { get; set; }

        /// <summary>
        /// Gets or sets trace parent identifier for tracing purpose.
        /// </summary>
        [ProtoMember(2)]
        public string TraceParentId { get; set; }

        /// <summary>
        /// Gets or sets trace state for tracing purpose.
        /// </summary>
        [ProtoMember(3)]
        public string TraceState { get; set; }
    }
}
