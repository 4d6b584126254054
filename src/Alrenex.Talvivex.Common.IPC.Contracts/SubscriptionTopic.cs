using System;
using System.Collections.Generic;
using ProtoBuf;

namespace Alrenex.Talvivex.Common.IPC.Contracts
{
    /// <summary>
    /// Class representing a topic subscription request in the IPC domain.
    /// </summary>
    [ProtoContract]
    public class SubscriptionTopic
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SubscriptionTopic"/> class.
        /// </summary>
        public SubscriptionTopic() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="SubscriptionTopic" /> class.
        /// </summary>
        /// <param name="topicId">The data topic identifier.</param>
        /// <param name="topicVersion">The topic version.</param>
        public SubscriptionTopic(int topicId, Guid topicVersion)
        {
            // The identifier and version are taken as given; no range or empty value check is
            // made.
            TopicId = topicId;
            TopicVersion = topicVersion;
            // Starts an empty tag list; the parameterless constructor leaves it null.
            TagIds = new List<int>();
        }

        /// <summary>
        /// Gets or sets the data topic identifier.
        /// </summary>
        [ProtoMember(1)]
        public int TopicId { get; set; }

        /// <summary>
        /// Gets or sets the Topic Version
        /// </summary>
        [ProtoMember(2)]
        public Guid TopicVersion { get; set; }
        
        /// <summary>
        /// Gets or sets the collection of tag identifiers that will be subscribed for the topic.
        /// </summary>
        [ProtoMember(3)]
        public List<int> TagIds { get; set; }

        /// <summary>
        /// Adds the tag id.
        /// </summary>
        /// <param name="tagId">The tag identifier.</param>
        public void AddTagId(int tagId)
        {
            // Creates the list lazily, because TagIds is null after the parameterless constructor
            // or when a deserialized message had no tags.
            if (TagIds == null)
            {
                TagIds = new List<int>();
            }
            // Duplicates are not filtered, so the same tag identifier can appear more than once.
            TagIds.Add(tagId);
        }
    }
}
