/*
 * Sends a whole WebService to add. CreateRoute gives target 12, operation 3, shared with
 * AddWebServiceResponse.
 */
using ProtoBuf;
using Alrenex.Talvivex.Common.IPC.Contracts;

namespace Alrenex.Talvivex.Connector.SOAP.IPC.Contracts.WebServiceRequests
{
    [ProtoContract]
    public class AddWebServiceRequest
    {
        public static RpcRoute CreateRoute()
        {
            return CommonSOAP.CreateRoute(CommonSOAP.TargetIdWebServices, CommonSOAP.OperationIdAddWebService);
        }

        [ProtoMember(1)]
		public WebService WebService { get; set; }
    }
}
