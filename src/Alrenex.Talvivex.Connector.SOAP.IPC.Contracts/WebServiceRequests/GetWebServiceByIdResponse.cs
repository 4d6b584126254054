/*
 * Returns the WebService in a public field under tag 1, which protobuf-net handles like a
 * property. The route is target 12, operation 2.
 */
using ProtoBuf;
using Alrenex.Talvivex.Common.IPC.Contracts;

namespace Alrenex.Talvivex.Connector.SOAP.IPC.Contracts.WebServiceRequests
{
    [ProtoContract]
    public class GetWebServiceByIdResponse
    {
        public static RpcRoute CreateRoute()
        {
            return CommonSOAP.CreateRoute(CommonSOAP.TargetIdWebServices, CommonSOAP.OperationIdGetWebServiceById);
        }

        [ProtoMember(1)]
		public WebService WebService;
    }
}
