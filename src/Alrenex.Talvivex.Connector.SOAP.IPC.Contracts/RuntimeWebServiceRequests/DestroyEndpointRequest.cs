/*
 * Names an endpoint by Guid for removal. CreateRoute targets the platform service, target 14,
 * operation 6, rather than the web service or method targets.
 */
using System;
using ProtoBuf;
using Alrenex.Talvivex.Common.IPC.Contracts;

namespace Alrenex.Talvivex.Connector.SOAP.IPC.Contracts.RuntimeWebServiceRequests
{
    [ProtoContract]
    public class DestroyEndpointRequest
    {
        public static RpcRoute CreateRoute()
        {
            return CommonSOAP.CreateRoute(CommonSOAP.TargetIdPlatformService, CommonSOAP.OpIdRuntimeDestroyEndpoint);
        }

        [ProtoMember(1)]
        public Guid EndpointId { get; set; }
    }
}
