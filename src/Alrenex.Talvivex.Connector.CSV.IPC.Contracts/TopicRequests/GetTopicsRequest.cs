/*
 * Request and response for listing all topics; the request has no members, so only its route,
 * target 12 with operation 1, tells the receiver what is asked. The response carries the list in a
 * public field.
 */
using System.Collections.Generic;
using ProtoBuf;
using Alrenex.Talvivex.Common.IPC.Contracts;

namespace Alrenex.Talvivex.Connector.CSV.IPC.Contracts.TopicRequests
{
    [ProtoContract]
    public class GetTopicsRequest
    {
        public static RpcRoute CreateRoute()
        {
            return CommonCSV.CreateRoute(CommonCSV.TargetIdTopics, CommonCSV.OperationIdGetTopics);
        }
    }

    [ProtoContract]
    public class GetTopicsResponse
    {
        [ProtoMember(1)]
        public List<Topic> Topics;

        public static RpcRoute CreateRoute()
        {
            return CommonCSV.CreateRoute(CommonCSV.TargetIdTopics, CommonCSV.OperationIdGetTopics);
        }
    }
}
