using ProtoBuf;

namespace Alrenex.Talvivex.Common.IPC.Contracts.DataTerminalRequests
{
    /// <summary>
    /// Request to confirm an active module.
    /// </summary>
    [ProtoContract]
    public class KeepAliveResponse
    {
        /// <summary>
        /// Route targetId
        /// </summary>
        public static RpcRoute CreateRoute() => Common.CreateRoute(
            targetId: Common.TargetIdDataTerminal,
            operationId: Common.DataTerminalOpIdKeepAlive);

        /// <summary>
        /// Represents valid alive request answers sent from a module.
        /// </summary>
        public enum ActiveStateType
        {
            /// <summary>
            /// None is value zero, so it is the default when no state is set; new members must be
            /// appended to keep existing values.
            /// </summary>
            None,
            Pending,
            Active,
        }
    }
}
