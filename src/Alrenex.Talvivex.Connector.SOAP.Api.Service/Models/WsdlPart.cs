/*
 * One WSDL document, given by its URL and its content.
 */
namespace Alrenex.Talvivex.Connector.SOAP.WebApi.Models
{
    public class WsdlPart
    {
        public string Url { get; set; }
        public string Content { get; set; }
    }
}
