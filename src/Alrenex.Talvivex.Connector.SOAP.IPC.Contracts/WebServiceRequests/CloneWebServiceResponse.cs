/*
 * Returns the copy as a WebService under ClonedWebService, tag 1.
 */
using ProtoBuf;
using Alrenex.Talvivex.Common.IPC.Contracts;

namespace Alrenex.Talvivex.Connector.SOAP.IPC.Contracts.WebServiceRequests
{
    [ProtoContract]
    public class CloneWebServiceResponse
    {
        [ProtoMember(1)]
        public WebService ClonedWebService { get; set; }
    }
}
