using ProtoBuf;

namespace Alrenex.Talvivex.Common.IPC.Contracts.DataTerminalRequests
{
    /// <summary>
    /// Response for retrieving a client version.
    /// </summary>
    [ProtoContract]
    public class GetVersionResponse
    {
        /// <summary>
        /// Gets or sets the module version.
        /// </summary>
        [ProtoMember(1)]
        public string ModuleVersion { get; set; }

        /// <summary>
        /// Gets or sets the protocol version.
        /// </summary>
        [ProtoMember(2)]
        public int ProtocolVersion { get; set; }
    }
}
