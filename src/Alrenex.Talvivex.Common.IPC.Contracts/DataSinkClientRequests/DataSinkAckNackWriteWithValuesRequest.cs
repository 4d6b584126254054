/*
 * Same fields as DataSinkAckNackWriteRequest plus a list of values at tag 3, matching the
 * parameters of IDataSinkClient.AckWriteTransactionWithValues.
 */
using System.Collections.Generic;

namespace Alrenex.Talvivex.Common.IPC.Contracts.DataSinkClientRequests
{
    [ProtoBuf.ProtoContract]
    public class DataSinkAckNackWriteWithValuesRequest
    {
        [ProtoBuf.ProtoMember(1)]
        public uint TransactionId { get; set; }
        [ProtoBuf.ProtoMember(2)]
        public int ResultCode { get; set; }
        [ProtoBuf.ProtoMember(3)]
        public List<DataValue> Values { get; set; }
    }
}
