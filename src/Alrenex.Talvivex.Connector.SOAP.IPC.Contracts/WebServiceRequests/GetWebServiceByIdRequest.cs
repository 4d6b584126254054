/*
 * Asks for one web service by its int ID. CreateRoute gives target 12, operation 2, shared with
 * GetWebServiceByIdResponse.
 */
using ProtoBuf;
using Alrenex.Talvivex.Common.IPC.Contracts;

namespace Alrenex.Talvivex.Connector.SOAP.IPC.Contracts.WebServiceRequests
{
    [ProtoContract]
    public class GetWebServiceByIdRequest
    {
        public static RpcRoute CreateRoute()
        {
            return CommonSOAP.CreateRoute(CommonSOAP.TargetIdWebServices, CommonSOAP.OperationIdGetWebServiceById);
        }

        [ProtoMember(1)]
        public int Id { get; set; }
    }
}
