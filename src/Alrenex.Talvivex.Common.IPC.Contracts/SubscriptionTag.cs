using ProtoBuf;

namespace Alrenex.Talvivex.Common.IPC.Contracts
{
    /// <summary>
    /// Class representing a subscription tag for outbound messaging (DataSource)
    /// </summary>
    [ProtoContract]
    public class SubscriptionTag
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SubscriptionTag" /> class.
        /// </summary>
        public SubscriptionTag() {}

        /// <summary>
        /// Initializes a new instance of the <see cref="SubscriptionTag" />  class.
        /// </summary>
        /// <param name="tagId">The tag identifier.</param>
        /// <param name="topicId">The topic identifier.</param>
        public SubscriptionTag(int tagId, int topicId)
        {
            TagId = tagId;
            TopicId = topicId;
        }

        /// <summary>
        /// Gets or sets the subscription tag identifier.
        /// </summary>
        [ProtoMember(1)]
        public int TagId { get; set; }
        
        /// <summary>
        /// Gets or sets the subscription topic identifier.
        /// </summary>
        [ProtoMember(2)]
        public int TopicId { get; set; }
    }
}
