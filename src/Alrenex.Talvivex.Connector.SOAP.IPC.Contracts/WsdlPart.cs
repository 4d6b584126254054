/*
 * One WSDL document as a URL with its text content. Web services and the parse, call and endpoint
 * requests hold lists of these.
 */
using ProtoBuf;
using Alrenex.Talvivex.Common.IPC.Contracts;

namespace Alrenex.Talvivex.Connector.SOAP.IPC.Contracts
{
    [ProtoContract]
    public class WsdlPart
    {
        [ProtoMember(1)]
		public string Url { get; set; }
        [ProtoMember(2)]
		public string Content { get; set; }
    }
}
