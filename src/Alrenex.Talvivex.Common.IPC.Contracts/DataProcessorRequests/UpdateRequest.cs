/*
 * Request sending a new list of input topics to a processor instance; it has the same fields as
 * BeginProcessingRequest and differs only in using the Update operation.
 */
using System;
using System.Collections.Generic;

namespace Alrenex.Talvivex.Common.IPC.Contracts.DataProcessorRequests
{
    [ProtoBuf.ProtoContract]
    public class UpdateRequest
    {
        [ProtoBuf.ProtoMember(1)]
        public Guid InstanceId { get; set; }
        [ProtoBuf.ProtoMember(2)]
        public List<DataTopic> InputTopics { get; set; }

        public static RpcRoute CreateRoute()
        {
            return Common.CreateRoute(Common.TargetIdDataProcessor, Common.DataProcessorOpIdUpdate);
        }
    }
}
