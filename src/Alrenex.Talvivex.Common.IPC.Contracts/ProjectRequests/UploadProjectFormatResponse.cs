using ProtoBuf;
using System.Collections.Generic;

namespace Alrenex.Talvivex.Common.IPC.Contracts.ProjectRequests {
    /// <summary>
    /// Model to be returned to ModuleServer after requesting a project format to be uploaded.
    /// </summary>
    [ProtoContract]
    public class UploadProjectFormatResponse {
        /// <summary>
        /// ID to route response to the correct clients
        /// </summary>
        public static RpcRoute CreateRoute() => Common.CreateRoute(
            targetId: Common.TargetIdProject,
            operationId: Common.ProjectOpIdUploadProjectFormat);

        /// <summary>
        /// Gets or sets the result of the Request.
        /// </summary>
        [ProtoMember(1)]
        public ApiResult Result { get; set; }

        /// <summary>
        /// Gets or sets a mapping between old data topic identifiers and their updated identifiers.
        /// </summary>
        [ProtoMember(2)]
        public Dictionary<int, int> TopicIdMap { get; set; }

        /// <summary>
        /// Gets or sets a mapping between old data topic identifiers and their topic names.
        /// </summary>
        [ProtoMember(3)]
        public Dictionary<int, string> TopicNameMap { get; set; }

        /// <summary>
        /// Gets or sets a mapping between old data tag identifiers and their updated identifiers.
        /// </summary>
        [ProtoMember(4)]
        public Dictionary<int, int> TagIdMap { get; set; }
    }
}
