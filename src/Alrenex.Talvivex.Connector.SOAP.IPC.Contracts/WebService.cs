/*
 * Protobuf contract for a configured SOAP web service. It holds the WSDL source, service URL and
 * binding, transport flags, authentication settings, a flag for storing credentials, and its
 * Method list.
 */
using System.Collections.Generic;
using ProtoBuf;
using Alrenex.Talvivex.Common.IPC.Contracts;

namespace Alrenex.Talvivex.Connector.SOAP.IPC.Contracts
{
    [ProtoContract]
    public class WebService
    {
        [ProtoMember(1)]
		public int Id { get; set; }
        [ProtoMember(2)]
		public string Name { get; set; }
        /// <summary>
        /// WSDL documents held as URL and content pairs, the same WsdlPart form that the parse,
        /// call and endpoint requests carry.
        /// </summary>
        [ProtoMember(3)]
		public List<WsdlPart> WsdlParts { get; set; }
        [ProtoMember(4)]
		public string ServiceUrl { get; set; }
        [ProtoMember(5)]
		public string BindingName { get; set; }
        [ProtoMember(6)]
		public bool AcceptAnyCertificate { get; set; }
        [ProtoMember(7)]
		public bool FollowRedirects { get; set; }
        [ProtoMember(8)]
		public bool EnableCallLogs { get; set; }
        [ProtoMember(9)]
		public AuthenticationType Authentication { get; set; }
        [ProtoMember(10)]
		public string Username { get; set; }
        [ProtoMember(11)]
		public string Password { get; set; }
        [ProtoMember(12)]
		public string OauthAuthorizationUrl { get; set; }
        [ProtoMember(13)]
		public string OauthClientId { get; set; }
        [ProtoMember(14)]
		public string OauthClientSecret { get; set; }
        [ProtoMember(15)]
		public bool StoreCredentials { get; set; }
        [ProtoMember(16)]
		public List<Method> Methods { get; set; }

        /// <summary>
        /// None is 0, the value a missing field reads back as, so a service sent without an
        /// authentication field defaults to None. Basic is 1 and OAuth is 2.
        /// </summary>
        public enum AuthenticationType
        {
            None = 0,
            Basic,
            OAuth
        }
    }
}
