namespace Alrenex.Talvivex.Connector.SOAP.Ops
{
    /// <summary>
    /// A tag together with the topic it belongs to, looked up by tag id when values arrive.
    /// </summary>
    public class SinkTag
    {
        public SinkTag(Topic topic, Tag tag)
        {
            Topic = topic;
            Tag = tag;
        }

        public Topic Topic { get; private set; }
        public Tag Tag { get; private set; }
    }
}
