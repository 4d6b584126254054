/*
 * Request that starts processing on one processor instance with a list of input topics, sent on
 * the data-processor BeginProcessing route.
 */
using System;
using System.Collections.Generic;

namespace Alrenex.Talvivex.Common.IPC.Contracts.DataProcessorRequests
{
    [ProtoBuf.ProtoContract]
    public class BeginProcessingRequest
    {
        [ProtoBuf.ProtoMember(1)]
        public Guid InstanceId { get; set; }
        [ProtoBuf.ProtoMember(2)]
        public List<DataTopic> InputTopics { get; set; }

        public static RpcRoute CreateRoute()
        {
            // Common.CreateRoute pairs the data-processor target id with the BeginProcessing
            // operation id, and BeginProcessingResponse builds the same pair.
            return Common.CreateRoute(Common.TargetIdDataProcessor, Common.DataProcessorOpIdBeginProcessing);
        }
    }
}
