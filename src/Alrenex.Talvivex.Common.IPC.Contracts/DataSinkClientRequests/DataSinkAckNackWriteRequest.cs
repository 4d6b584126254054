/*
 * Message that acknowledges or rejects one write transaction, given by id, with an int result
 * code; it defines no CreateRoute.
 */
namespace Alrenex.Talvivex.Common.IPC.Contracts.DataSinkClientRequests
{
    [ProtoBuf.ProtoContract]
    public class DataSinkAckNackWriteRequest
    {
        [ProtoBuf.ProtoMember(1)]
        public uint TransactionId { get; set; }
        [ProtoBuf.ProtoMember(2)]
        public int ResultCode { get; set; }
    }
}
