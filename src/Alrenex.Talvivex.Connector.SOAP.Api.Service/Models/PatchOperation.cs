/*
 * One patch operation held as three strings: op, path and value.
 */
namespace Alrenex.Talvivex.Connector.SOAP.WebApi.Models
{
    public class PatchOperation
    {
        public string op { get; set; }
        public string path { get; set; }
        public string value { get; set; }
    }
}
