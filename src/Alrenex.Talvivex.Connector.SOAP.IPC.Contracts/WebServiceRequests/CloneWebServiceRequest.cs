/*
 * Names the web service to clone by its int ID. It has no route helper.
 */
using ProtoBuf;
using Alrenex.Talvivex.Common.IPC.Contracts;

namespace Alrenex.Talvivex.Connector.SOAP.IPC.Contracts.WebServiceRequests
{
    [ProtoContract]
    public class CloneWebServiceRequest
    {
        [ProtoMember(1)]
        public int WebServiceId { get; set; }
    }
}
