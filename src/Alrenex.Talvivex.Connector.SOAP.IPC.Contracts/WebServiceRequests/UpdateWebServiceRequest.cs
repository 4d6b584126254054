/*
 * Sends the whole WebService, not only changed fields, on target 12, operation 4.
 */
using ProtoBuf;
using Alrenex.Talvivex.Common.IPC.Contracts;

namespace Alrenex.Talvivex.Connector.SOAP.IPC.Contracts.WebServiceRequests
{
    [ProtoContract]
    public class UpdateWebServiceRequest
    {
        public static RpcRoute CreateRoute()
        {
            return CommonSOAP.CreateRoute(CommonSOAP.TargetIdWebServices, CommonSOAP.OperationIdUpdateWebService);
        }

        [ProtoMember(1)]
		public WebService WebService { get; set; }
    }
}
