using System.Collections.Generic;
using ProtoBuf;

namespace Alrenex.Talvivex.Common.IPC.Contracts.ProjectRequests
{
    /// <summary>
    /// Model to be returned to ModuleServer after requesting a project to be uploaded.
    /// </summary>
    [ProtoContract]
    public class UploadProjectResponse
    {
        /// <summary>
        /// Same route, target 9, operation 2, as UploadProjectRequest, so the response pairs with
        /// that request.
        /// </summary>
        public static RpcRoute CreateRoute() => Common.CreateRoute(
            targetId: Common.TargetIdProject,
            operationId: Common.ProjectOpIdUploadProject);

        /// <summary>
        /// Gets or sets the result of the Request.
        /// </summary>
        [ProtoMember(1)]
        public ApiResult Result { get; set; }

        /// <summary>
        /// Gets or sets a mapping between old topic identifiers and their updated identifiers.
        /// </summary>
        [ProtoMember(2)]
        public Dictionary<int, int> TopicIdMap { get; set; }

        /// <summary>
        /// Gets or sets a mapping between old tag identifiers and their updated identifiers.
        /// </summary>
        [ProtoMember(3)]
        public Dictionary<int, int> TagIdMap { get; set; }
    }
}
