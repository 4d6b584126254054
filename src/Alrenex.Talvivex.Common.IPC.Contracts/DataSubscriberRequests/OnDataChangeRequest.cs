using System;
using System.Collections.Generic;
using ProtoBuf;

namespace Alrenex.Talvivex.Common.IPC.Contracts.DataSubscriberRequests {
    /// <summary>
    /// Class representing a data change request in the IPC domain (data source -> data subscriber).
    /// </summary>
    [ProtoContract]
    public class OnDataChangeRequest {
        /// <summary>
        /// ID to route the correct recipient.
        /// </summary>
        public static RpcRoute CreateRoute() => Common.CreateRoute(Common.TargetIdDataSubscriber, Common.DataSubscriberOpIdOnDataChange);

        /// <summary>
        /// Gets or sets the subscription identifier.
        /// </summary>
        [ProtoMember(1)]
        public Guid SubscriptionId { get; set; }

        /// <summary>
        /// Gets or sets the collection of value data points.
        /// </summary>
        [ProtoMember(2)]
        public List<DataValue> Values { get; set; }

        /// <summary>
        /// Gets or sets trace parent id for tracing purpose.
        /// </summary>
        [ProtoMember(3)]
        public string TraceParentId { get; set; }

        /// <summary>
        /// Gets or sets the trace state for tracing purposes.
        /// </summary>
        [ProtoMember(4)]
        public string TraceState { get; set; }
    }
}
