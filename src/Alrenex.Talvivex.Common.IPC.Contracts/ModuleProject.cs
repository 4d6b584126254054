using System;
using ProtoBuf;

namespace Alrenex.Talvivex.Common.IPC.Contracts
{
    /// <summary>
    /// Class representing a project on module level.
    /// </summary>
    [ProtoContract]
    public class ModuleProject
    {
        /// <summary>
        /// Gets or sets the project name.
        /// </summary>
        [ProtoMember(1)]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the project category.
        /// </summary>
        [ProtoMember(2)]
        public ModuleProjectCategory Category { get; set; }

        /// <summary>
        /// Gets or sets the source data terminal type id.
        /// </summary>
        [ProtoMember(3)]
        public Guid TypeId { get; set; }

        /// <summary>
        /// Gets or sets the source service id.
        /// </summary>
        [ProtoMember(4)]
        public Guid ServiceId { get; set; }

        /// <summary>
        /// Gets or sets the source version.
        /// </summary>
        [ProtoMember(5)]
        public string Version { get; set; }

        /// <summary>
        /// Gets or sets the project content.
        /// </summary>
        [ProtoMember(6)]
        public byte[] Content { get; set; }
    }
}
