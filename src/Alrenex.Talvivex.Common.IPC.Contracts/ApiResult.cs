/*
 * Carries a numeric result code and a text message, serialized by protobuf-net as fields 1 and 2.
 */
namespace Alrenex.Talvivex.Common.IPC.Contracts
{
    using ProtoBuf;

    [ProtoContract]
    public class ApiResult
    {
        [ProtoMember(1)]
        public int ResultCode { get; set; }
        [ProtoMember(2)]
        public string Message { get; set; }
    }
}
