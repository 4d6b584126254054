using ProtoBuf;

namespace Alrenex.Talvivex.Common.IPC.Contracts.DataSinkRequests
{
    /// <summary>
    /// Class representing a response to a client request wanting to initiate subscription.
    /// </summary>
    [ProtoContract]
    public class BeginReceiveResponse
    {
        /// <summary>
        /// ID to route the correct recipient.
        /// </summary>
        public static RpcRoute CreateRoute() => Common.CreateRoute(Common.TargetIdDataSink, Common.DataSinkOpIdBeginReceive);

        /// <summary>
        /// Gets or set the data mappings for the data sinks.
        /// </summary>
        [ProtoMember(1)]
        public BeginReceiveResult Mappings { get; set; }
    }
}
