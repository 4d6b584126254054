/*
 * Request that delivers one transaction of values from a client to the data sink, with a
 * transaction id and timestamp, on the ReceiveData route. Fields 1 to 4 match the parameters of
 * IDataSink.OnDataChange after its channel argument, and those of IDataSinkRpc.OnDataChange.
 */
using System.Collections.Generic;

namespace Alrenex.Talvivex.Common.IPC.Contracts.DataSinkRequests
{
    [ProtoBuf.ProtoContract]
    public class ReceiveDataRequest
    {
        [ProtoBuf.ProtoMember(1)]
        public uint ClientId { get; set; }
        [ProtoBuf.ProtoMember(2)]
        public uint TransactionId { get; set; }
        [ProtoBuf.ProtoMember(3)]
        public System.DateTime TransactionTimestamp { get; set; }
        [ProtoBuf.ProtoMember(4)]
        public List<DataValue> Values { get; set; }
        /// <summary>
        /// The trace strings take tags 5 and 6, after the data fields.
        /// </summary>
        [ProtoBuf.ProtoMember(5)]
        public string TraceParentId { get; set; }
        [ProtoBuf.ProtoMember(6)]
        public string TraceState { get; set; }

        public static RpcRoute CreateRoute()
        {
            return Common.CreateRoute(Common.TargetIdDataSink, Common.DataSinkOpIdReceiveData);
        }
    }
}
