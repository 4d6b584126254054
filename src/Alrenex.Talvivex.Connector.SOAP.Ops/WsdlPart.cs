/*
 * Pairs a WSDL document's URL with its text content. Both are set once in the constructor and
 * cannot change afterwards, and a list of them is what IWebServiceProxy.InitAsync takes.
 */
using Alrenex.Talvivex.Common.Interfaces;
using Alrenex.Talvivex.Common.IPC.Contracts;
using Alrenex.Talvivex.Connector.SOAP.IPC.Contracts;
using Alrenex.Talvivex.Connector.SOAP.Ops.Interfaces;

namespace Alrenex.Talvivex.Connector.SOAP.Ops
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
