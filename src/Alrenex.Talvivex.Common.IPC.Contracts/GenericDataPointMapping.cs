/*
 * Pairs a source id with a sink id as protobuf fields 1 and 2.
 */
using ProtoBuf;

namespace Alrenex.Talvivex.Common.IPC.Contracts
{
    [ProtoContract]
    public class GenericDataPointMapping
    {
        /// <summary>
        /// protobuf-net uses this empty constructor when deserializing.
        /// </summary>
        public GenericDataPointMapping() {}
        
        public GenericDataPointMapping(int sourceId, int sinkId)
        {
            SourceId = sourceId;
            SinkId = sinkId;
        }

        [ProtoMember(1)]
        public int SourceId { get; set; }
        [ProtoMember(2)]
        public int SinkId { get; set; }
    }
}
