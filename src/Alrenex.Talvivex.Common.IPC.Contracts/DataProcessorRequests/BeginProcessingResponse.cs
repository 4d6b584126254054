/*
 * Reply to BeginProcessingRequest that echoes the instance id and returns the processor's output
 * topics, the type IDataProcessor.BeginProcessing returns.
 */
using System;

namespace Alrenex.Talvivex.Common.IPC.Contracts.DataProcessorRequests
{
    [ProtoBuf.ProtoContract]
    public class BeginProcessingResponse
    {
        [ProtoBuf.ProtoMember(1)]
        public Guid InstanceId { get; set; }
        [ProtoBuf.ProtoMember(2)]
        public ProcessorOutputTopics OutputTopics { get; set; }

        /// <summary>
        /// Same target and operation as BeginProcessingRequest.CreateRoute, so request and reply
        /// share one route.
        /// </summary>
        public static RpcRoute CreateRoute()
        {
            return Common.CreateRoute(Common.TargetIdDataProcessor, Common.DataProcessorOpIdBeginProcessing);
        }
    }
}
