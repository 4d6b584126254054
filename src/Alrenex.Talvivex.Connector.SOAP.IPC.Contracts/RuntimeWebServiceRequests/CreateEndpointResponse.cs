/*
 * Wraps a CreateSoapEndpointResult holding the new endpoint's Guid, a result code and a message.
 */
using ProtoBuf;
using Alrenex.Talvivex.Common.IPC.Contracts;

namespace Alrenex.Talvivex.Connector.SOAP.IPC.Contracts.RuntimeWebServiceRequests
{
    [ProtoContract]
    public class CreateEndpointResponse
    {
        [ProtoMember(1)]
        public CreateSoapEndpointResult Result { get; set; }
    }
}
