/*
 * Protobuf contract for a topic, holding its id, name, Guid version, access mode, generics kind,
 * generator topic id, data points, origin and description. Access, Generics and DataPoints are
 * public fields rather than properties, and protobuf-net serializes both kinds the same way.
 */
namespace Alrenex.Talvivex.Common.IPC.Contracts
{
    using System;
    using System.Collections.Generic;
    using ProtoBuf;

    [ProtoContract]
    public class DataTopic
    {
        public enum AccessType
        {
            ReadWrite = 0,  // Default
            ReadOnly = 1,
            WriteOnly = 2,
            Process = 3
        };

        /// <summary>
        /// None is 0, so a topic that never sets Generics reads as None, just as an unset Access
        /// reads as ReadWrite.
        /// </summary>
        public enum GenericsType
        {
            None = 0,
            Generic = 1,
            GenericInputs = 2
        };

        [ProtoMember(1)]
        public int Id { get; set; }
        [ProtoMember(2)]
        public string Name { get; set; }
        [ProtoMember(3)]
        public Guid Version { get; set; }
        [ProtoMember(4)]
        public AccessType Access;
        [ProtoMember(5)]
        public GenericsType Generics;
        [ProtoMember(6)]
        public int GeneratorTopicId { get; set; }
        /// <summary>
        /// Unlike the other members, this list is a plain field and may be null when no data points
        /// were set or received.
        /// </summary>
        [ProtoMember(7)]
        public List<DataPoint> DataPoints;
        [ProtoMember(8)]
        public string Origin { get; set; }
        [ProtoMember(9)]
        public string Description { get; set; }
    }
}
