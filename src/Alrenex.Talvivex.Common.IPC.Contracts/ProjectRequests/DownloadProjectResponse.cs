using ProtoBuf;

namespace Alrenex.Talvivex.Common.IPC.Contracts.ProjectRequests
{
    /// <summary>
    /// Model to be returned to ModuleServer after requesting a project to be downloaded.
    /// </summary>
    [ProtoContract]
    public class DownloadProjectResponse
    {
        /// <summary>
        /// ID to route response to the correct clients
        /// </summary>
        public static RpcRoute CreateRoute() => Common.CreateRoute(
            targetId: Common.TargetIdProject,
            operationId: Common.ProjectOpIdDownloadProject);

        /// <summary>
        /// Gets or sets the result of the Request.
        /// </summary>
        [ProtoMember(1)]
        public ApiResult Result { get; set; }

        /// <summary>
        /// Gets or sets the project content in binary.
        /// </summary>
        [ProtoMember(2)]
        public byte[] Content { get; set; }
    }
}
