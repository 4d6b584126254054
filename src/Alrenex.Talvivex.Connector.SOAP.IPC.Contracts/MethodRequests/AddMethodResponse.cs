/*
 * Returns a Method after an add. Its route, target 13 and operation 3, matches AddMethodRequest's
 * route.
 */
using ProtoBuf;
using Alrenex.Talvivex.Common.IPC.Contracts;

namespace Alrenex.Talvivex.Connector.SOAP.IPC.Contracts.MethodRequests
{
    [ProtoContract]
    public class AddMethodResponse
    {
        public static RpcRoute CreateRoute()
        {
            return CommonSOAP.CreateRoute(CommonSOAP.TargetIdMethods, CommonSOAP.OperationIdAddMethod);
        }

        [ProtoMember(1)]
		public Method Method { get; set; }
    }
}
