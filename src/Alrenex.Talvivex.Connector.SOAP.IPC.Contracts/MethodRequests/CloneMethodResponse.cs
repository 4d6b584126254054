/*
 * Returns the copy as a full Method under tag 1. It has no CreateRoute helper.
 */
using ProtoBuf;
using Alrenex.Talvivex.Common.IPC.Contracts;

namespace Alrenex.Talvivex.Connector.SOAP.IPC.Contracts.MethodRequests
{
    [ProtoContract]
    public class CloneMethodResponse
    {
        [ProtoMember(1)]
        public Method ClonedMethod { get; set; }
    }
}
