/*
 * Names the web service to remove by its int ID. The route is target 12, operation 5, shared with
 * RemoveWebServiceResponse.
 */
using ProtoBuf;
using Alrenex.Talvivex.Common.IPC.Contracts;

namespace Alrenex.Talvivex.Connector.SOAP.IPC.Contracts.WebServiceRequests
{
    [ProtoContract]
    public class RemoveWebServiceRequest
    {
        public static RpcRoute CreateRoute()
        {
            return CommonSOAP.CreateRoute(CommonSOAP.TargetIdWebServices, CommonSOAP.OperationIdRemoveWebService);
        }

        [ProtoMember(1)]
        public int Id { get; set; }
    }
}
