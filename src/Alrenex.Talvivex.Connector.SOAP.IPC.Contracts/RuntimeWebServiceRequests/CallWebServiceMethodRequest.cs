/*
 * Describes one self-contained call. It carries the WSDL URL and parts, service and method names,
 * authentication type and credentials, transport flags, and input values as strings keyed by name,
 * so no stored web service or endpoint is involved. Its tag numbers differ from
 * CreateEndpointRequest's for the same settings. For example, Authentication is tag 5 here and tag
 * 3 there, so the two messages cannot be read as each other.
 */
using System.Collections.Generic;
using ProtoBuf;
using Alrenex.Talvivex.Common.IPC.Contracts;

namespace Alrenex.Talvivex.Connector.SOAP.IPC.Contracts.RuntimeWebServiceRequests
{
	[ProtoContract]
	public class CallWebServiceMethodRequest
	{
		[ProtoMember(1)]
		public string WsdlUrl { get; set; }
		[ProtoMember(2)]
		public List<WsdlPart> WsdlParts { get; set; }
		[ProtoMember(3)]
		public string ServiceName { get; set; }
		[ProtoMember(4)]
		public string MethodName { get; set; }
		[ProtoMember(5)]
		public WebService.AuthenticationType Authentication { get; set; }
		[ProtoMember(6)]
		public string Username { get; set; }
		[ProtoMember(7)]
		public string Password { get; set; }
		[ProtoMember(8)]
		public string OauthAuthorizationUrl { get; set; }
		[ProtoMember(9)]
		public string OauthClientId { get; set; }
		[ProtoMember(10)]
		public string OauthClientSecret { get; set; }
		[ProtoMember(11)]
		public bool FollowRedirects { get; set; }
		[ProtoMember(12)]
		public bool AcceptAnyCertificate { get; set; }
		[ProtoMember(13)]
		public bool EnableCallLogs { get; set; }
		[ProtoMember(14)]
		public Dictionary<string, string> InputValues { get; set; }
	}
}
