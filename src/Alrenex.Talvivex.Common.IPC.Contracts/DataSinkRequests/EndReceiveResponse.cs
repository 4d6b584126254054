/*
 * Empty reply to EndReceiveRequest; a protobuf message with no members serializes to zero bytes.
 */
namespace Alrenex.Talvivex.Common.IPC.Contracts.DataSinkRequests
{
    [ProtoBuf.ProtoContract]
    public class EndReceiveResponse
    {
    }
}
