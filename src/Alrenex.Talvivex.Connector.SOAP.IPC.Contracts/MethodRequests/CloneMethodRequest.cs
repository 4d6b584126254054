/*
 * Names the method to clone by its int ID. Unlike most request classes, it builds no RpcRoute of
 * its own.
 */
using ProtoBuf;
using Alrenex.Talvivex.Common.IPC.Contracts;

namespace Alrenex.Talvivex.Connector.SOAP.IPC.Contracts.MethodRequests
{
    [ProtoContract]
    public class CloneMethodRequest
    {
        [ProtoMember(1)]
        public int MethodId { get; set; }
    }
}
