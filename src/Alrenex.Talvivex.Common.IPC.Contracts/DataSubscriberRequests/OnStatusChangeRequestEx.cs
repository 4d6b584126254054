using System;
using System.Collections.Generic;
using ProtoBuf;

namespace Alrenex.Talvivex.Common.IPC.Contracts.DataSubscriberRequests
{
    /// <summary>
    /// Class representing a change of status for a specific subscription in the IPC domain.
    /// This class is extended to support the topic status per topic.
    /// </summary>
    [ProtoContract]
    public class OnStatusChangeRequestEx
    {
        /// <summary>
        /// ID to route the correct recipient.
        /// </summary>
        public static RpcRoute CreateRoute() => Common.CreateRoute(Common.TargetIdDataSubscriber, Common.DataSubscriberOpIdOnStatusChangeEx);

        /// <summary>
        /// Gets or sets the subscription identifier.
        /// </summary>
        [ProtoMember(1)]
        public Guid SubscriptionId { get; set; }

        /// <summary>
        /// Gets or sets the collective status type.
        /// </summary>
        [ProtoMember(2)]
        public DataTerminalStatusType CollectiveStatus { get; set; }

        /// <summary>
        /// Gets or sets the topic status collection.
        /// </summary>
        [ProtoMember(3)]
        public List<TopicStatus> TopicStatuses { get; set; }

        /// <summary>
        /// Gets or sets the status message.
        /// </summary>
        [ProtoMember(4)]
        public string StatusMessage { get; set; }

        /// <summary>
        /// Gets or sets the trace parent identifier for tracing purposes.
        /// </summary>
        [ProtoMember(5)]
        public string TraceParentId { get; set; }

        /// <summary>
        /// Gets or sets the trace state for tracing purposes.
        /// </summary>
        [ProtoMember(6)]
        public string TraceState { get; set; }
    }
}
