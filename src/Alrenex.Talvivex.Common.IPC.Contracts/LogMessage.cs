using ProtoBuf;

namespace Alrenex.Talvivex.Common.IPC.Contracts
{
    /// <summary>
    /// Class representing a module log message in the IPC domain.
    /// </summary>
    [ProtoContract]
    public class LogMessage
    {
        /// <summary>
        /// Gets or sets the numeric identifier of the log message.
        /// </summary>
        [ProtoMember(1)]
        public uint id { get; set; }

        /// <summary>
        /// Gets or sets the log event timestamp.
        /// </summary>
        [ProtoMember(2)]
        public string time { get; set; }

        /// <summary>
        /// Gets or sets the log event source.
        /// </summary>
        [ProtoMember(3)]
        public string source { get; set; }

        /// <summary>
        /// Gets or sets the log event level.
        /// </summary>
        [ProtoMember(4)]
        public byte level { get; set; }

        /// <summary>
        /// Gets or sets the log event message.
        /// </summary>
        [ProtoMember(5)]
        public string message { get; set; }
    }
}
