/*
 * Request that ends processing for one processor instance, carrying only its id on the
 * EndProcessing route.
 */
using System;

namespace Alrenex.Talvivex.Common.IPC.Contracts.DataProcessorRequests
{
    [ProtoBuf.ProtoContract]
    public class EndProcessingRequest
    {
        [ProtoBuf.ProtoMember(1)]
        public Guid InstanceId { get; set; }

        public static RpcRoute CreateRoute()
        {
            return Common.CreateRoute(Common.TargetIdDataProcessor, Common.DataProcessorOpIdEndProcessing);
        }
    }
}
