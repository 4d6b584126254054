/*
 * Reply to GetAvailableProcessorOutputsRequest, carrying the topics as one DataTopicCollection
 * under protobuf tag 1.
 */
namespace Alrenex.Talvivex.Common.IPC.Contracts.CoreServiceRequests
{
    [ProtoBuf.ProtoContract]
    public class GetAvailableProcessorOutputsResponse
    {
        [ProtoBuf.ProtoMember(1)]
        public DataTopicCollection Topics { get; set; }
    }
}
