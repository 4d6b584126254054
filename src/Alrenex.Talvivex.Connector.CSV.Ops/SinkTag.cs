namespace Alrenex.Talvivex.Connector.CSV.Ops {
    /// <summary>
    /// A tag together with the topic it belongs to, so a received value finds its file.
    /// </summary>
    public class SinkTag {
        public SinkTag(Topic topic, Tag tag) {
            Topic = topic;
            Tag = tag;
        }

        public Topic Topic { get; }
        public Tag Tag { get; }
    }
}
