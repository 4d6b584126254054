/*
 * Protobuf-net message naming an owner and one processor instance, paired with
 * GetAvailableProcessorOutputsResponse; unlike most requests here it defines no CreateRoute.
 */
using System;

namespace Alrenex.Talvivex.Common.IPC.Contracts.CoreServiceRequests
{
    [ProtoBuf.ProtoContract]
    public class GetAvailableProcessorOutputsRequest
    {
        /// <summary>
        /// Tag numbers 1 and 2 identify these fields on the wire, so renumbering them breaks
        /// messages exchanged with peers that use the old tags.
        /// </summary>
        [ProtoBuf.ProtoMember(1)]
        public Guid OwnerId { get; set; }
        [ProtoBuf.ProtoMember(2)]
        public Guid ProcessorInstanceId { get; set; }
    }
}
