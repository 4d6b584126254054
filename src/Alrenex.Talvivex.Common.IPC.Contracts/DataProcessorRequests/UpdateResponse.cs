/*
 * Reply returning the processor's output topics after an update; IDataProcessor exposes this call
 * as UpdateAndGetOutputs and IDataProcessorRpc as Update.
 */
using System;

namespace Alrenex.Talvivex.Common.IPC.Contracts.DataProcessorRequests
{
    [ProtoBuf.ProtoContract]
    public class UpdateResponse
    {
        [ProtoBuf.ProtoMember(1)]
        public Guid InstanceId { get; set; }
        [ProtoBuf.ProtoMember(2)]
        public ProcessorOutputTopics OutputTopics { get; set; }

        public static RpcRoute CreateRoute()
        {
            return Common.CreateRoute(Common.TargetIdDataProcessor, Common.DataProcessorOpIdUpdate);
        }
    }
}
