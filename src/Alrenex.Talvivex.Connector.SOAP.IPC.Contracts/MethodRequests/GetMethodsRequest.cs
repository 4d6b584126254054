/*
 * Has no fields. Only its route, target 13 and operation 1, identifies the request, and it
 * serializes to no data.
 */
using ProtoBuf;
using Alrenex.Talvivex.Common.IPC.Contracts;

namespace Alrenex.Talvivex.Connector.SOAP.IPC.Contracts.MethodRequests
{
    [ProtoContract]
    public class GetMethodsRequest
    {
        public static RpcRoute CreateRoute()
        {
            return CommonSOAP.CreateRoute(CommonSOAP.TargetIdMethods, CommonSOAP.OperationIdGetMethods);
        }
    }
}
