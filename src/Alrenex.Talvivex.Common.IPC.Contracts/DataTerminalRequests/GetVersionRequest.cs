using ProtoBuf;

namespace Alrenex.Talvivex.Common.IPC.Contracts.DataTerminalRequests
{
    /// <summary>
    /// Request to retrieve a client version.
    /// </summary>
    [ProtoContract]
    public class GetVersionRequest
    {
        /// <summary>
        /// Gets or sets the core version.
        /// </summary>
        [ProtoMember(1)]
        public string CoreVersion { get; set; }
    }
}
