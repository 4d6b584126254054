/*
 * Carries a username and password for one subject of one module, each identified by both an id and
 * a name. StoreCredentials is a flag sent alongside them, serialized with the rest as protobuf
 * fields 1 to 7.
 */
namespace Alrenex.Talvivex.Common.IPC.Contracts
{
    using ProtoBuf;

    [ProtoContract]
    public class DataTerminalCredentials
    {
        [ProtoMember(1)]
        public int ModuleId { get; set; }
        [ProtoMember(2)]
        public string ModuleName { get; set; }
        [ProtoMember(3)]
        public int SubjectId { get; set; }
        [ProtoMember(4)]
        public string SubjectName { get; set; }
        [ProtoMember(5)]
        public string Username { get; set; }
        [ProtoMember(6)]
        public string Password { get; set; }
        [ProtoMember(7)]
        public bool StoreCredentials { get; set; }
    }
}
