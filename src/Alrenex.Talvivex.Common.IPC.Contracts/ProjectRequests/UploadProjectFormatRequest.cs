using System;
using ProtoBuf;

namespace Alrenex.Talvivex.Common.IPC.Contracts.ProjectRequests {
    /// <summary>
    /// Model to be used by ModuleServer to request a project format to be uploaded.
    /// </summary>
    [ProtoContract]
    public class UploadProjectFormatRequest {
        /// <summary>
        /// Request ID to route the request to correct method
        /// </summary>
        public static RpcRoute CreateRoute() => Common.CreateRoute(
            targetId: Common.TargetIdProject,
            operationId: Common.ProjectOpIdUploadProjectFormat);

        /// <summary>
        /// Gets or sets the project format content in binary.
        /// </summary>
        [ProtoMember(1)]
        public byte[] Content { get; set; }

        /// <summary>
        /// Gets or sets a value indicating the engine should replace any pending project.
        /// </summary>
        [ProtoMember(2)]
        public bool ReplaceExisting { get; set; }

        /// <summary>
        /// Gets or sets a string containing the decryption password to be used.
        /// </summary>
        [ProtoMember(3)]
        public String DecryptionPassword { get; set; }
    }
}
