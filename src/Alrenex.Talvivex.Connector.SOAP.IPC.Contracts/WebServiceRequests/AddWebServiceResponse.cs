/*
 * Returns a WebService on target 12, operation 3, the same route as AddWebServiceRequest.
 */
using ProtoBuf;
using Alrenex.Talvivex.Common.IPC.Contracts;

namespace Alrenex.Talvivex.Connector.SOAP.IPC.Contracts.WebServiceRequests
{
    [ProtoContract]
    public class AddWebServiceResponse
    {
        public static RpcRoute CreateRoute()
        {
            return CommonSOAP.CreateRoute(CommonSOAP.TargetIdWebServices, CommonSOAP.OperationIdAddWebService);
        }

        [ProtoMember(1)]
		public WebService WebService { get; set; }
    }
}
