/*
 * Returns a Method as UpdatedMethod on target 13, operation 4, the same route as
 * UpdateMethodRequest.
 */
using ProtoBuf;
using Alrenex.Talvivex.Common.IPC.Contracts;

namespace Alrenex.Talvivex.Connector.SOAP.IPC.Contracts.MethodRequests
{
    [ProtoContract]
    public class UpdateMethodResponse
    {
        public static RpcRoute CreateRoute()
        {
            return CommonSOAP.CreateRoute(CommonSOAP.TargetIdMethods, CommonSOAP.OperationIdUpdateMethod);
        }

        [ProtoMember(1)]
        public Method UpdatedMethod { get; set; }
    }
}
