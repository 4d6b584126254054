/*
 * Reports a removal as one Success flag on target 13, operation 5. False is the bool default, so
 * an absent field also reads as false.
 */
using ProtoBuf;
using Alrenex.Talvivex.Common.IPC.Contracts;

namespace Alrenex.Talvivex.Connector.SOAP.IPC.Contracts.MethodRequests
{
    [ProtoContract]
    public class RemoveMethodResponse
    {
        public static RpcRoute CreateRoute()
        {
            return CommonSOAP.CreateRoute(CommonSOAP.TargetIdMethods, CommonSOAP.OperationIdRemoveMethod);
        }

        [ProtoMember(1)]
        public bool Success { get; set; }
    }
}
