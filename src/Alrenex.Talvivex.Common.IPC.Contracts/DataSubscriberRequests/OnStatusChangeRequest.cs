using System;
using ProtoBuf;
using ProtoBuf.Meta;

namespace Alrenex.Talvivex.Common.IPC.Contracts.DataSubscriberRequests
{
    /// <summary>
    /// Class representing a change of status for a specific subscription in the IPC domain.
    /// </summary>
    [ProtoContract]
    public class OnStatusChangeRequest
    {
        /// <summary>
        /// ID to route the correct recipient.
        /// </summary>
        public static RpcRoute CreateRoute() => Common.CreateRoute(Common.TargetIdDataSubscriber, Common.DataSubscriberOpIdOnStatusChange);

        /// <summary>
        /// Gets or sets the subscription identifier.
        /// </summary>
        [ProtoMember(1)]
        public Guid SubscriptionId { get; set; }

        /// <summary>
        /// Gets or sets the status type.
        /// </summary>
        [ProtoMember(2)]
        public DataTerminalStatusType Status { get; set; }

        /// <summary>
        /// Gets or sets the status message.
        /// </summary>
        [ProtoMember(3)]
        public string StatusMessage { get; set; }

        /// <summary>
        /// Gets or sets the trace parent identifier for tracing purposes.
        /// </summary>
        [ProtoMember(4)]
        public string TraceParentId { get; set; }

        /// <summary>
        /// Gets or sets the trace state for tracing purposes.
        /// </summary>
        [ProtoMember(5)]
        public string TraceState { get; set; }
    }
}
