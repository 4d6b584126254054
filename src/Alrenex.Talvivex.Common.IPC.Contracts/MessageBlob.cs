using ProtoBuf;

namespace Alrenex.Talvivex.Common.IPC.Contracts
{
    /// <summary>
    /// Class representing an arbritrary message blob in the IPC domain.
    /// </summary>
    [ProtoContract]
    public class MessageBlob
    {
        /// <summary>
        /// Gets or sets the blob content.
        /// </summary>
        [ProtoMember(1)]
        public byte[] Blob { get; set; }
    }
}
