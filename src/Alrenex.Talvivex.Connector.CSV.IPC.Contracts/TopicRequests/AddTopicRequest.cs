/*
 * Request and response for adding a topic: the request sends the topic definition and the response
 * returns a topic. Both build the same route, target 12 with operation 3, so a reply is addressed
 * like its request.
 */
using ProtoBuf;
using Alrenex.Talvivex.Common.IPC.Contracts;

namespace Alrenex.Talvivex.Connector.CSV.IPC.Contracts.TopicRequests
{
    [ProtoContract]
    public class AddTopicRequest
    {
        [ProtoMember(1)]
        public Topic Topic { get; set; }

        public static RpcRoute CreateRoute()
        {
            return CommonCSV.CreateRoute(CommonCSV.TargetIdTopics, CommonCSV.OperationIdAddTopic);
        }
    }

    [ProtoContract]
    public class AddTopicResponse
    {

        [ProtoMember(1)]
        public Topic Topic { get; set; }

        public static RpcRoute CreateRoute()
        {
            return CommonCSV.CreateRoute(CommonCSV.TargetIdTopics, CommonCSV.OperationIdAddTopic);
        }
    }
}
