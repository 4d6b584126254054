using ProtoBuf;

namespace Alrenex.Talvivex.Common.IPC.Contracts.DataTerminalRequests
{
    /// <summary>
    /// Reply to a request to confirm an active module.
    /// </summary>
    [ProtoContract]
    public class KeepAliveRequest
    {
        /// <summary>
        /// Route targetId
        /// </summary>
        public static RpcRoute CreateRoute() => Common.CreateRoute(
            targetId: Common.TargetIdDataTerminal,
            operationId: Common.DataTerminalOpIdKeepAlive);

        /// <summary>
        /// Gets or sets the state of the active module status reply.
        /// </summary>
        [ProtoMember(1)]
        public ModuleActiveStateType ActiveState;
    }
}
