/*
 * Import/export record of a topic that names a method and carries its parameters as Tags.
 */
namespace Alrenex.Talvivex.Connector.SOAP.Api.ImportExport
{
    public class Topic
    {
        public int? Id { get; set; }
        public string Name { get; set; }
        public string Direction { get; set; }
        public string MethodName { get; set; }
        public Tag[] Tags { get; set; }
    }
}
