using System.Collections.Generic;
using ProtoBuf;

namespace Alrenex.Talvivex.Common.IPC.Contracts
{
    /// <summary>
    /// Composition representing the outbound topics regarding a data oriented processor terminal.
    /// </summary>
    [ProtoContract]
    public class ProcessorOutputTopics
    {
        /// <summary>
        /// The outbound topics.
        /// </summary>
        [ProtoMember(1)]
        public List<DataTopic> DataTopics { get; set; }

        /// <summary>
        /// The generic mappings.
        /// </summary>
        [ProtoMember(2)]
        public List<GenericDataPointMapping> GenericMappings { get; set; }
    }
}
