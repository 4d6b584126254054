/*
 * Returns a List of Method in a public field, routed like GetMethodsRequest on target 13,
 * operation 1. An empty list sends no entries and can read back as null.
 */
using System.Collections.Generic;
using ProtoBuf;
using Alrenex.Talvivex.Common.IPC.Contracts;

namespace Alrenex.Talvivex.Connector.SOAP.IPC.Contracts.MethodRequests
{
    [ProtoContract]
    public class GetMethodsResponse
    {
        public static RpcRoute CreateRoute()
        {
            return CommonSOAP.CreateRoute(CommonSOAP.TargetIdMethods, CommonSOAP.OperationIdGetMethods);
        }

        [ProtoMember(1)]
		public List<Method> Methods;
    }
}
