/*
 * Request that ends reception for one client id on the data-sink EndReceive route, sending two
 * trace strings with it.
 */
namespace Alrenex.Talvivex.Common.IPC.Contracts.DataSinkRequests
{
    [ProtoBuf.ProtoContract]
    public class EndReceiveRequest
    {
        [ProtoBuf.ProtoMember(1)]
        public uint ClientId { get; set; }
        /// <summary>
        /// TraceParentId and TraceState are plain strings, and this contract puts no format on
        /// them; ReceiveDataRequest carries the same pair.
        /// </summary>
        [ProtoBuf.ProtoMember(2)]
        public string TraceParentId { get; set; }
        [ProtoBuf.ProtoMember(3)]
        public string TraceState { get; set; }

        public static RpcRoute CreateRoute()
        {
            return Common.CreateRoute(Common.TargetIdDataSink, Common.DataSinkOpIdEndReceive);
        }
    }
}
