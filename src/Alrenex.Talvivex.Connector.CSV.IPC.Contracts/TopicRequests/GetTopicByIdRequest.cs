/*
 * Request and response for fetching one topic by ID; both build the route target 12, operation 2.
 * The response exposes the topic as a public field rather than a property, which protobuf still
 * serializes under tag 1.
 */
using ProtoBuf;
using Alrenex.Talvivex.Common.IPC.Contracts;

namespace Alrenex.Talvivex.Connector.CSV.IPC.Contracts.TopicRequests
{
    [ProtoContract]
    public class GetTopicByIdRequest
    {
        [ProtoMember(1)]
        public int Id { get; set; }

        public static RpcRoute CreateRoute()
        {
            return CommonCSV.CreateRoute(CommonCSV.TargetIdTopics, CommonCSV.OperationIdGetTopicById);
        }
    }

    [ProtoContract]
    public class GetTopicByIdResponse
    {
        [ProtoMember(1)]
        public Topic Topic;

        public static RpcRoute CreateRoute()
        {
            return CommonCSV.CreateRoute(CommonCSV.TargetIdTopics, CommonCSV.OperationIdGetTopicById);
        }
    }
}
