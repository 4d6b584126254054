using ProtoBuf;

namespace Alrenex.Talvivex.Common.IPC.Contracts
{
    /// <summary>
    /// Represents an Rpc route used for communication.
    /// </summary>
    [ProtoContract]
    public class RpcRoute
    {
        /// <summary>
        /// The target identifier at the recipient.
        /// </summary>
        [ProtoMember(1)]
        public ushort TargetId { get; set; }

        /// <summary>
        /// The operation identifier at the recipient.
        /// </summary>
        [ProtoMember(2)]
        public ushort OperationId { get; set; }

        /// <summary>
        /// The message reference.
        /// </summary>
        [ProtoMember(3)]
        public int MessageRef { get; set; }
    }
}
