/*
 * Returns the Method in a public field rather than a property. protobuf-net serializes that field
 * under tag 1 the same way. The route is target 13, operation 2.
 */
using ProtoBuf;
using Alrenex.Talvivex.Common.IPC.Contracts;

namespace Alrenex.Talvivex.Connector.SOAP.IPC.Contracts.MethodRequests
{
    [ProtoContract]
    public class GetMethodByIdResponse
    {
        public static RpcRoute CreateRoute()
        {
            return CommonSOAP.CreateRoute(CommonSOAP.TargetIdMethods, CommonSOAP.OperationIdGetMethodById);
        }

        [ProtoMember(1)]
		public Method Method;
    }
}
