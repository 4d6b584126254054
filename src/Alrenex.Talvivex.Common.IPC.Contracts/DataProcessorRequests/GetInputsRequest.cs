/*
 * Request for the input topics of one processor instance, identified by its id alone, on the
 * GetInputs route.
 */
using System;

namespace Alrenex.Talvivex.Common.IPC.Contracts.DataProcessorRequests
{
    [ProtoBuf.ProtoContract]
    public class GetInputsRequest
    {
        [ProtoBuf.ProtoMember(1)]
        public Guid InstanceId { get; set; }

        public static RpcRoute CreateRoute()
        {
            return Common.CreateRoute(Common.TargetIdDataProcessor, Common.DataProcessorOpIdGetInputs);
        }
    }
}
