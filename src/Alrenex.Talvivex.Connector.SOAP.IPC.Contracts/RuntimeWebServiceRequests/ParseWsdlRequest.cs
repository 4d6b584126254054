/*
 * Asks for a WSDL to be parsed from a URL and inline parts, with redirect and certificate flags.
 * It has the same fields and tags as WebServiceRequests.ParseWsdlRequest but is a separate class.
 */
using System.Collections.Generic;
using ProtoBuf;
using Alrenex.Talvivex.Common.IPC.Contracts;

namespace Alrenex.Talvivex.Connector.SOAP.IPC.Contracts.RuntimeWebServiceRequests
{
	[ProtoContract]
	public class ParseWsdlRequest
	{
		[ProtoMember(1)]
		public string WsdlUrl { get; set; }
		[ProtoMember(2)]
		public List<WsdlPart> WsdlParts { get; set; }
        [ProtoMember(3)]
        public bool FollowRedirects { get; set; }
        [ProtoMember(4)]
        public bool AcceptAnyCertificate { get; set; }
    }
}
