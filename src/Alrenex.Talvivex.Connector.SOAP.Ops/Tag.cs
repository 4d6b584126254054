namespace Alrenex.Talvivex.Connector.SOAP.Ops
{
    /// <summary>
    /// One parameter of a topic's method; Id is the data sink tag id the platform writes to and
    /// PropertyName the key of the value in the runtime call.
    /// </summary>
    public class Tag
    {
        public int Id { get; set; }
        public string DisplayName { get; set; }
        public string PropertyName { get; set; }
        public bool IsVirtual { get; set; }
        public int TopicId { get; set; }
    }
}
