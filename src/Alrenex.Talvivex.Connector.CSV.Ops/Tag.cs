namespace Alrenex.Talvivex.Connector.CSV.Ops {
    /// <summary>
    /// One column group of a topic; Id is the sink-side value id the platform writes to.
    /// </summary>
    public class Tag {
        public int Id { get; set; }
        public string Name { get; set; }
        public int TopicId { get; set; }
    }
}
