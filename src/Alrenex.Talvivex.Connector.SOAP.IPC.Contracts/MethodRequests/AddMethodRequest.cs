/*
 * Carries a whole Method to add. CreateRoute gives target 13, operation 3, the same route
 * AddMethodResponse builds.
 */
using ProtoBuf;
using Alrenex.Talvivex.Common.IPC.Contracts;

namespace Alrenex.Talvivex.Connector.SOAP.IPC.Contracts.MethodRequests
{
    [ProtoContract]
    public class AddMethodRequest
    {
        public static RpcRoute CreateRoute()
        {
            return CommonSOAP.CreateRoute(CommonSOAP.TargetIdMethods, CommonSOAP.OperationIdAddMethod);
        }

        [ProtoMember(1)]
		public Method Method { get; set; }
    }
}
