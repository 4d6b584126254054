/*
 * Carries a WSDL URL and inline parts to parse, with redirect and certificate flags. It matches
 * RuntimeWebServiceRequests.ParseWsdlRequest field for field but is a distinct type.
 */
using System.Collections.Generic;
using ProtoBuf;
using Alrenex.Talvivex.Common.IPC.Contracts;

namespace Alrenex.Talvivex.Connector.SOAP.IPC.Contracts.WebServiceRequests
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
