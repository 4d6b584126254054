using System.Collections.Generic;
using ProtoBuf;

namespace Alrenex.Talvivex.Common.IPC.Contracts
{
    /// <summary>
    /// Composition representing a status node.
    /// </summary>
    [ProtoContract]
    public class StatusNode
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="StatusNode" /> class.
        /// </summary>
        public StatusNode()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="StatusNode" /> class.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <param name="name">The name.</param>
        /// <param name="status">The status.</param>
        /// <param name="isParent">If true indicates no value.</param>
        /// <param name="parentId">The parent identifier.</param>
        public StatusNode(int id, string name, StatusType status, bool isParent, int parentId)
        {
            // Only this constructor creates Children; the parameterless one leaves it null until
            // deserialization fills it.
            Id = id;
            Name = name;
            Status = status;
            // IsParent set to true indicates the node carries no value of its own.
            IsParent = isParent;
            ParentId = parentId;
            // Starts with an empty list so callers can add children without a null check.
            Children = new List<StatusNode>();
        }

        #endregion

        /// <summary>
        /// Gets or sets The statusnode identifier.
        /// </summary>
        [ProtoMember(1)]
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets the statusnode name.
        /// </summary>
        [ProtoMember(2)]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the statusnode status value.
        /// </summary>
        [ProtoMember(3)]
        public StatusType Status { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the statusnode is part of a hierarchy which contains other statusnodes.
        /// </summary>
        [ProtoMember(4)]
        public bool IsParent { get; set; }

        /// <summary>
        /// Gets or sets the statusnode's child statusnodes.
        /// </summary>
        [ProtoMember(5)]
        public List<StatusNode> Children;

        /// <summary>
        /// Gets or sets the status node parent identifier.
        /// </summary>
        [ProtoMember(6)]
        public int ParentId { get; set; }

        /// <summary>
        /// Represents the application's status.
        /// </summary>
        public enum StatusType
        {
            /// <summary>
            /// Undefined is value zero, so an unset or defaulted status reads as Undefined.
            /// </summary>
            Undefined,
            Ok,
            Warning,
            Error
        }
    }
}
