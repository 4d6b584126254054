/*
 * Asks for a web service's methods by its int ID. No route helper is defined.
 */
using ProtoBuf;
using Alrenex.Talvivex.Common.IPC.Contracts;

namespace Alrenex.Talvivex.Connector.SOAP.IPC.Contracts.WebServiceRequests
{
    [ProtoContract]
    public class GetWebServiceMethodsRequest
    {
        [ProtoMember(1)]
        public int Id { get; set; }
    }
}
