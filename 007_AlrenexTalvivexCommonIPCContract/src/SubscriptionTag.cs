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
            // TagId and TopicId have no ProtoMember attributes, so protobuf-net does not serialize
            // them even though the class is a contract.
            TagId = tagId;
            TopicId = topicId;
        }

        /// <summary>
        /// Gets or sets the subscription tag identifier.
        /// </summary>
        public int TagId { get; set; }
        
        /// <summary>
        /// Gets or sets the subscription topic identifier.
        /// </summary>
        public int TopicId { get; set; }
    }
}
