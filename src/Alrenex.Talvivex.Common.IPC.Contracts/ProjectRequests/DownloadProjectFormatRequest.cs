using ProtoBuf;
using System;
using System.Collections.Generic;

namespace Alrenex.Talvivex.Common.IPC.Contracts.ProjectRequests {
    /// <summary>
    /// Model to be used by ModuleServer to request a project format to be downloaded.
    /// This project format is excluding endpoint ids and server service identifiers.
    /// </summary>
    [ProtoContract]
    public class DownloadProjectFormatRequest {
        /// <summary>
        /// Request ID to route the request to correct method
        /// </summary>
        public static RpcRoute CreateRoute() => Common.CreateRoute(
            targetId: Common.TargetIdProject,
            operationId: Common.ProjectOpIdDownloadProjectFormat);

        /// <summary>
        /// Gets or sets the project format version supported by the client.
        /// (Suggested format: MAJOR.MINOR.HOTFIX.BUILD)
        /// </summary>
        [ProtoMember(1)]
        public string FormatVersion { get; set; }

        /// <summary>
        /// Gets or sets the tasks (processors) that should be included in the project.
        /// If left empty, all tasks will be included.
        /// </summary>
        [ProtoMember(2)]
        public List<int> TaskIdFilter { get; set; }

        /// <summary>
        /// Gets or sets the topics that should be included in the project.
        /// If a task is included, all its input and output topics will be included as well.
        /// If left empty, all topics will be included.
        /// </summary>
        [ProtoMember(3)]
        public List<int> TopicIdFilter { get; set; }

        /// <summary>
        /// Gets or sets the encryption option to use when downloading the project format.
        /// </summary>
        [ProtoMember(4)]
        public ProjectFormatTypes.EncryptionOptionType EncryptionOption { get; set; }

        /// <summary>
        /// Gets or sets the credentials option to use when downloading the project format.
        /// </summary>
        [ProtoMember(5)]
        public ProjectFormatTypes.CredentialsOptionType CredentialsOption { get; set; }

        /// <summary>
        /// Gets or sets the network hosts option to use when downloading the project format.
        /// </summary>
        [ProtoMember(6)]
        public ProjectFormatTypes.NetworkHostOptionType NetworkHostOption { get; set; }

        /// <summary>
        /// Gets or sets a string containing the encryption password to be used.
        /// </summary>
        [ProtoMember(7)]
        public String EncryptionPassword { get; set; }
    }
}
