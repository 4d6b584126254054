/*
 * Names the method to remove by its int ID. The route is target 13, operation 5, shared with
 * RemoveMethodResponse.
 */
using ProtoBuf;
using Alrenex.Talvivex.Common.IPC.Contracts;

namespace Alrenex.Talvivex.Connector.SOAP.IPC.Contracts.MethodRequests
{
    [ProtoContract]
    public class RemoveMethodRequest
    {
        public static RpcRoute CreateRoute()
        {
            return CommonSOAP.CreateRoute(CommonSOAP.TargetIdMethods, CommonSOAP.OperationIdRemoveMethod);
        }

        [ProtoMember(1)]
        public int Id { get; set; }
    }
}
