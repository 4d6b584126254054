/*
 * Holds an address and its content text, both fixed once the constructor assigns them.
 */
namespace Alrenex.Talvivex.Connector.SOAP.Client
{
    public class WsdlPart
    {
        public WsdlPart(string url, string content)
        {
            Url = url;
            Content = content;
        }

        public string Url { get; private set; }
        public string Content { get; private set; }
    }
}
