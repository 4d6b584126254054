/*
 * Request that registers a processor for an owner, who is given both as a Guid and as a URN
 * string, along with the processor's Guid and name.
 */
using System;

namespace Alrenex.Talvivex.Common.IPC.Contracts.DataProcessorRequests
{
    [ProtoBuf.ProtoContract]
    public class CreateRequest
    {
        [ProtoBuf.ProtoMember(1)]
        public Guid OwnerId { get; set; }
        [ProtoBuf.ProtoMember(2)]
        public string OwnerUrn { get; set; }
        [ProtoBuf.ProtoMember(3)]
        public Guid ProcessorId { get; set; }
        [ProtoBuf.ProtoMember(4)]
        public string ProcessorName { get; set; }

        /// <summary>
        /// Routes to the data-processor Create operation; CreateResponse builds the identical
        /// route.
        /// </summary>
        public static RpcRoute CreateRoute()
        {
            return Common.CreateRoute(Common.TargetIdDataProcessor, Common.DataProcessorOpIdCreate);
        }
    }
}
