/*
 * Request and response for updating a topic: the request carries the edited definition and the
 * response returns the updated topic. Both build the same route, target 12 with operation 4, so a
 * reply is addressed like its request.
 */
using ProtoBuf;
using Alrenex.Talvivex.Common.IPC.Contracts;

namespace Alrenex.Talvivex.Connector.CSV.IPC.Contracts.TopicRequests
{
    [ProtoContract]
    public class UpdateTopicRequest
    {
        [ProtoMember(1)]
        public Topic Topic { get; set; }

        public static RpcRoute CreateRoute()
        {
            return CommonCSV.CreateRoute(CommonCSV.TargetIdTopics, CommonCSV.OperationIdUpdateTopic);
        }
    }

    [ProtoContract]
    public class UpdateTopicResponse
    {
        [ProtoMember(1)]
        public Topic UpdatedTopic { get; set; }

        public static RpcRoute CreateRoute()
        {
            return CommonCSV.CreateRoute(CommonCSV.TargetIdTopics, CommonCSV.OperationIdUpdateTopic);
        }
    }

}
