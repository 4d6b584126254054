/*
 * Protobuf contract carrying the data root folder as its one member.
 */
using ProtoBuf;

namespace Alrenex.Talvivex.Connector.CSV.IPC.Contracts
{
    [ProtoContract]
    public class Settings
    {
        [ProtoMember(1)]
        public string DataRootFolder { get; set; }
    }
}
