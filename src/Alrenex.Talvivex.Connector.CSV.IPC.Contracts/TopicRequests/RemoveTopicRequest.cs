/*
 * Request and response for removing a topic by ID, both routed to target 12 with operation 5; the
 * response reports the outcome only as a success flag, with no message or returned topic.
 */
using ProtoBuf;
using Alrenex.Talvivex.Common.IPC.Contracts;

namespace Alrenex.Talvivex.Connector.CSV.IPC.Contracts.TopicRequests
{
    [ProtoContract]
    public class RemoveTopicRequest
    {
        [ProtoMember(1)]
        public int Id { get; set; }

        public static RpcRoute CreateRoute()
        {
            return CommonCSV.CreateRoute(CommonCSV.TargetIdTopics, CommonCSV.OperationIdRemoveTopic);
        }
    }

    [ProtoContract]
    public class RemoveTopicResponse
    {
        [ProtoMember(1)]
        public bool Success { get; set; }

        public static RpcRoute CreateRoute()
        {
            return CommonCSV.CreateRoute(CommonCSV.TargetIdTopics, CommonCSV.OperationIdRemoveTopic);
        }
    }
}
