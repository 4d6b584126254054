/*
 * Sends the whole Method rather than changed fields alone. The route is target 13, operation 4.
 */
using ProtoBuf;
using Alrenex.Talvivex.Common.IPC.Contracts;

namespace Alrenex.Talvivex.Connector.SOAP.IPC.Contracts.MethodRequests
{
    [ProtoContract]
    public class UpdateMethodRequest
    {
        public static RpcRoute CreateRoute()
        {
            return CommonSOAP.CreateRoute(CommonSOAP.TargetIdMethods, CommonSOAP.OperationIdUpdateMethod);
        }

        [ProtoMember(1)]
		public Method Method { get; set; }
    }
}
