/*
 * Returns a WebService as UpdatedWebService on target 12, operation 4, the same route as
 * UpdateWebServiceRequest.
 */
using ProtoBuf;
using Alrenex.Talvivex.Common.IPC.Contracts;

namespace Alrenex.Talvivex.Connector.SOAP.IPC.Contracts.WebServiceRequests
{
    [ProtoContract]
    public class UpdateWebServiceResponse
    {
        public static RpcRoute CreateRoute()
        {
            return CommonSOAP.CreateRoute(CommonSOAP.TargetIdWebServices, CommonSOAP.OperationIdUpdateWebService);
        }

        [ProtoMember(1)]
        public WebService UpdatedWebService { get; set; }
    }
}
