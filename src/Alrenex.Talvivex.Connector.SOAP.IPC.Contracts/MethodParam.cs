/*
 * Protobuf contract describing one parameter of a Method. It holds the name, the property it maps
 * to, the type name, the direction, and the optional, complex and virtual flags.
 */
using ProtoBuf;
using Alrenex.Talvivex.Common.IPC.Contracts;

namespace Alrenex.Talvivex.Connector.SOAP.IPC.Contracts
{
    [ProtoContract]
    public class MethodParam
    {
        [ProtoMember(1)]
		public int Id { get; set; }
        [ProtoMember(2)]
		public string Name { get; set; }
        [ProtoMember(3)]
		public string PropertyName { get; set; }
        [ProtoMember(5)]
		public string TypeName { get; set; }
        [ProtoMember(6)]
		public DirectionType Direction { get; set; }
        [ProtoMember(7)]
		public bool IsOptional { get; set; }
        [ProtoMember(8)]
		public bool IsComplex { get; set; }
        [ProtoMember(9)]
		public bool IsVirtual { get; set; }


        /// <summary>
        /// This enum is separate from Method.DirectionType. In 0, Out 1 and Result 2 go over the
        /// wire as numbers.
        /// </summary>
        public enum DirectionType
        {
            In,
            Out,
            Result
        }
    }
}
