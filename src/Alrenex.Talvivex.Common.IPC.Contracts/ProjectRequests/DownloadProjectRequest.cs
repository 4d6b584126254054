using ProtoBuf;

namespace Alrenex.Talvivex.Common.IPC.Contracts.ProjectRequests
{
    /// <summary>
    /// Model to be used by ModuleServer to request a full project to be downloaded.
    /// </summary>
    [ProtoContract]
    public class DownloadProjectRequest
    {
        /// <summary>
        /// Request ID to route the request to correct method
        /// </summary>
        public static RpcRoute CreateRoute() => Common.CreateRoute(
            targetId: Common.TargetIdProject,
            operationId: Common.ProjectOpIdDownloadProject);
    }
}
