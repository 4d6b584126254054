/*
 * Reports a removal as one Success flag on target 12, operation 5. An absent field reads back as
 * false.
 */
using ProtoBuf;
using Alrenex.Talvivex.Common.IPC.Contracts;

namespace Alrenex.Talvivex.Connector.SOAP.IPC.Contracts.WebServiceRequests
{
    [ProtoContract]
    public class RemoveWebServiceResponse
    {
        public static RpcRoute CreateRoute()
        {
            return CommonSOAP.CreateRoute(CommonSOAP.TargetIdWebServices, CommonSOAP.OperationIdRemoveWebService);
        }

        [ProtoMember(1)]
        public bool Success { get; set; }
    }
}
