/*
 * Reports whether a data sink was set up, along with the list of generic data point mappings, as a
 * protobuf contract with fields 1 and 2.
 */
namespace Alrenex.Talvivex.Common.IPC.Contracts
{
    using System.Collections.Generic;
    using ProtoBuf;

    [ProtoContract]
    public class BeginReceiveResult
    {
        /// <summary>
        /// protobuf-net needs a parameterless constructor here, since it creates the object first
        /// and then sets the members while deserializing.
        /// </summary>
        public BeginReceiveResult()
        {
        }

        public BeginReceiveResult(bool dataSinkEstablished, List<GenericDataPointMapping> genericMappings)
        {
            this.DataSinkEstablished = dataSinkEstablished;
            this.GenericMappings = genericMappings;
        }

        [ProtoMember(1)]
        public bool DataSinkEstablished { get; set; }
        [ProtoMember(2)]
        public List<GenericDataPointMapping> GenericMappings { get; set; }
    }
}
