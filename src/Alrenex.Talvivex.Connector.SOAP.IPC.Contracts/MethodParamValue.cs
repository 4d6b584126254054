/*
 * Protobuf contract for one parameter value held as a string, keyed by parameter Id and property
 * name. Call inputs and outputs carry lists of these.
 */
using ProtoBuf;
using Alrenex.Talvivex.Common.IPC.Contracts;

namespace Alrenex.Talvivex.Connector.SOAP.IPC.Contracts
{
    [ProtoContract]
    public class MethodParamValue
    {
        [ProtoMember(1)]
		public int Id { get; set; }
        [ProtoMember(2)]
		public string PropertyName { get; set; }
        [ProtoMember(3)]
		public string Value { get; set; }
    }
}
