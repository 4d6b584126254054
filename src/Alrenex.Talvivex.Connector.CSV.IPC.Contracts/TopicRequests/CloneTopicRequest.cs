/*
 * Protobuf pair for cloning a topic: the request gives the source topic's ID and the response
 * carries the new copy.
 */
using ProtoBuf;
using Alrenex.Talvivex.Common.IPC.Contracts;

namespace Alrenex.Talvivex.Connector.CSV.IPC.Contracts.TopicRequests
{
    [ProtoContract]
    public class CloneTopicRequest
    {
        [ProtoMember(1)]
        public int TopicId { get; set; }
    }

    [ProtoContract]
    public class CloneTopicResponse
    {
        [ProtoMember(1)]
        public Topic ClonedTopic { get; set; }
    }
}
