/*
 * Protobuf contract naming one column and its data type as text.
 */
using ProtoBuf;

namespace Alrenex.Talvivex.Connector.CSV.IPC.Contracts
{
    [ProtoContract]
    public class Field
    {
        [ProtoMember(1)]
        public string Name { get; set; }  
        [ProtoMember(2)]
        public string DataType { get; set; }
    }
}
