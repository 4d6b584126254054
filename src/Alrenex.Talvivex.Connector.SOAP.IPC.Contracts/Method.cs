/*
 * Protobuf contract for one callable web service method: its ID, display name, direction,
 * parameter list, method name and owning web service ID.
 */
using System.Collections.Generic;
using ProtoBuf;
using Alrenex.Talvivex.Common.IPC.Contracts;

namespace Alrenex.Talvivex.Connector.SOAP.IPC.Contracts
{
    [ProtoContract]
    public class Method
    {
        [ProtoMember(1)]
		public int Id { get; set; }
        [ProtoMember(2)]
		public string Name { get; set; }
        [ProtoMember(3)]
		public DirectionType Direction { get; set; }
        [ProtoMember(4)]
		public List<MethodParam> Params { get; set; }
        [ProtoMember(5)]
		public string MethodName { get; set; }
        [ProtoMember(6)]
		public int WebServiceId { get; set; }


        /// <summary>
        /// Sent as a number: Input 0, Output 1, Function 2. Reordering or inserting members changes
        /// how values read back.
        /// </summary>
        public enum DirectionType
        {
            Input,
            Output,
            Function
        }
    }
}
