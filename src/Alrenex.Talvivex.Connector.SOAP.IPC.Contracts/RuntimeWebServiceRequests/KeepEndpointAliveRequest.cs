/*
 * Names an endpoint by Guid to keep alive. CreateRoute targets the platform service, target 14,
 * operation 4, alongside the destroy request.
 */
using System;
using ProtoBuf;
using Alrenex.Talvivex.Common.IPC.Contracts;

namespace Alrenex.Talvivex.Connector.SOAP.IPC.Contracts.RuntimeWebServiceRequests
{
    [ProtoContract]
    public class KeepEndpointAliveRequest
    {
        public static RpcRoute CreateRoute()
        {
            return CommonSOAP.CreateRoute(CommonSOAP.TargetIdPlatformService, CommonSOAP.OpIdRuntimeKeepEndpointAlive);
        }

        [ProtoMember(1)]
        public Guid EndpointId { get; set; }
    }
}
