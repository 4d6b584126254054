using System.Collections.Generic;
using ProtoBuf;
using Alrenex.Talvivex.Common.IPC.Contracts.StatusReceiverRequests;

namespace Alrenex.Talvivex.Common.IPC.Contracts.DataSinkRequests
{
    /// <summary>
    /// Class representing a client begin receive request in the IPC domain.
    /// </summary>
    [ProtoContract]
    public class BeginReceiveRequest
    {
        /// <summary>
        /// ID to route the correct recipient.
        /// </summary>
        public static RpcRoute CreateRoute() => Common.CreateRoute(Common.TargetIdDataSink, Common.DataSinkOpIdBeginReceive);

        /// <summary>
        /// Gets or sets the client identifier.
        /// </summary>
        [ProtoMember(1)]
        public uint ClientId { get; set; }

        /// <summary>
        /// Gets or sets name of the client.
        /// </summary>
        [ProtoMember(2)]
        public string ClientName { get; set; }

        /// <summary>
        /// Gets or sets the user credential collection.
        /// </summary>
        [ProtoMember(3)]
        public List<DataTerminalCredentials> Credentials { get; set; }

        /// <summary>
        /// Gets or sets the subscription topics.
        /// </summary>
        [ProtoMember(4)]
        public List<DataTopic> DataSinkTopics { get; set; }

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
