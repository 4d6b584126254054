/*
 * Reply echoing the instance id and returning its input topics as a DataTopicCollection, the type
 * IDataProcessor.GetInputs returns.
 */
using System;

namespace Alrenex.Talvivex.Common.IPC.Contracts.DataProcessorRequests
{
    [ProtoBuf.ProtoContract]
    public class GetInputsResponse
    {
        [ProtoBuf.ProtoMember(1)]
        public Guid InstanceId { get; set; }
        [ProtoBuf.ProtoMember(2)]
        public DataTopicCollection InputTopics { get; set; }

        public static RpcRoute CreateRoute()
        {
            return Common.CreateRoute(Common.TargetIdDataProcessor, Common.DataProcessorOpIdGetInputs);
        }
    }
}
