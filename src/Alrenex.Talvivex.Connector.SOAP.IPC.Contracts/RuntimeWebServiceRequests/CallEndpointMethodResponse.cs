/*
 * Wraps a SoapEndpointMethodCallResult, whose outputs are DataValue objects keyed by property
 * name.
 */
using ProtoBuf;
using Alrenex.Talvivex.Common.IPC.Contracts;

namespace Alrenex.Talvivex.Connector.SOAP.IPC.Contracts.RuntimeWebServiceRequests
{
    [ProtoContract]
    public class CallEndpointMethodResponse
    {
        [ProtoMember(1)]
        public SoapEndpointMethodCallResult Result { get; set; }
    }
}
