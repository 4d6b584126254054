using ProtoBuf;

namespace Alrenex.Talvivex.Common.IPC.Contracts.ProjectRequests
{
    /// <summary>
    /// Model to be used by ModuleServer to request a full project to be uploaded.
    /// </summary>
    [ProtoContract]
    public class UploadProjectRequest
    {
        /// <summary>
        /// Request ID to route the request to correct method
        /// </summary>
        public static RpcRoute CreateRoute() => Common.CreateRoute(
            targetId: Common.TargetIdProject,
            operationId: Common.ProjectOpIdUploadProject);

        /// <summary>
        /// Gets or sets the project content in binary.
        /// </summary>
        [ProtoMember(1)]
        public byte[] Content { get; set; }
    }
}
