/*
 * Returns a List of WebService in a public field, routed on target 12, operation 1. An empty list
 * sends no entries and can read back as null.
 */
using System.Collections.Generic;
using ProtoBuf;
using Alrenex.Talvivex.Common.IPC.Contracts;

namespace Alrenex.Talvivex.Connector.SOAP.IPC.Contracts.WebServiceRequests
{
    [ProtoContract]
    public class GetWebServicesResponse
    {
        public static RpcRoute CreateRoute()
        {
            return CommonSOAP.CreateRoute(CommonSOAP.TargetIdWebServices, CommonSOAP.OperationIdGetWebServices);
        }

        [ProtoMember(1)]
        public List<WebService> WebServices;
    }
}
