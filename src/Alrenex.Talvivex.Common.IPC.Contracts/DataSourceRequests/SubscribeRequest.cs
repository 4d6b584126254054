using System;
using System.Collections.Generic;
using ProtoBuf;
using Alrenex.Talvivex.Common.IPC.Contracts.StatusReceiverRequests;

namespace Alrenex.Talvivex.Common.IPC.Contracts.DataSourceRequests
{
    /// <summary>
    /// Class representing a subscription request in the IPC domain.
    /// </summary>
    [ProtoContract]
    public class SubscribeRequest
    {
        /// <summary>
        /// Gets or sets user credentials associated with the request.
        /// </summary>
        [ProtoMember(1)]
        public List<DataTerminalCredentials> Credentials { get; set; }

        /// <summary>
        /// Gets or sets the custom subscription topics.
        /// </summary>
        [ProtoMember(2)]
        public List<SubscriptionTopic> Topics { get; set; }

        /// <summary>
        /// Gets or sets the subscriber name.
        /// </summary>
        [ProtoMember(3)]
        public string SubscriberName { get; set; }

        /// <summary>
        /// Gets or sets the subscriber identifier.
        /// </summary>
        [ProtoMember(4)]
        public Guid SubscriberId { get; set; }

        /// <summary>
        /// Gets or sets the protocol compatibility.
        /// </summary>
        [ProtoMember(5)]
        public int Compatibility { get; set; }

        /// <summary>
        /// Gets or sets the trace parent identifier for tracing purposes.
        /// </summary>
        [ProtoMember(6)]
        public string TraceParentId { get; set; }

        /// <summary>
        /// Gets or sets the trace state for tracing purposes.
        /// </summary>
        [ProtoMember(7)]
        public string TraceState { get; set; }
    }
}
