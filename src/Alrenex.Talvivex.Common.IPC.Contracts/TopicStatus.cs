/*
 * Protobuf pair of a topic id and its DataTerminalStatusType, as listed in
 * OnStatusChangeRequestEx.
 */
using ProtoBuf;

namespace Alrenex.Talvivex.Common.IPC.Contracts
{
    [ProtoContract]
    public class TopicStatus
    {
        [ProtoMember(1)]
        public int TopicId { get; set; }
        [ProtoMember(2)]
        public DataTerminalStatusType Status { get; set; }
    }
}
