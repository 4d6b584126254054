/*
 * Has no fields. Its route, target 12 and operation 1, is all it conveys.
 */
using ProtoBuf;
using Alrenex.Talvivex.Common.IPC.Contracts;

namespace Alrenex.Talvivex.Connector.SOAP.IPC.Contracts.WebServiceRequests
{
    [ProtoContract]
    public class GetWebServicesRequest
    {
        public static RpcRoute CreateRoute()
        {
            return CommonSOAP.CreateRoute(CommonSOAP.TargetIdWebServices, CommonSOAP.OperationIdGetWebServices);
        }
    }
}
