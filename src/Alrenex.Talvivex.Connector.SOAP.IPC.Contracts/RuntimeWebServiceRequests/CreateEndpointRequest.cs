/*
 * Describes an endpoint to create: the WSDL URL and parts, the authentication type with Basic or
 * OAuth credentials, and redirect, certificate and call-log flags. Unlike
 * CallWebServiceMethodRequest, it names no service, method or inputs. Those travel later in
 * CallEndpointMethodRequest, which refers to an endpoint by its Guid.
 */
using System.Collections.Generic;
using ProtoBuf;
using Alrenex.Talvivex.Common.IPC.Contracts;

namespace Alrenex.Talvivex.Connector.SOAP.IPC.Contracts.RuntimeWebServiceRequests
{
    [ProtoContract]
    public class CreateEndpointRequest
    {
        [ProtoMember(1)]
        public string WsdlUrl { get; set; }
        [ProtoMember(2)]
        public List<WsdlPart> WsdlParts { get; set; }
        [ProtoMember(3)]
        public WebService.AuthenticationType Authentication { get; set; }
        [ProtoMember(4)]
        public string Username { get; set; }
        [ProtoMember(5)]
        public string Password { get; set; }
        [ProtoMember(6)]
        public string OauthAuthorizationUrl { get; set; }
        [ProtoMember(7)]
        public string OauthClientId { get; set; }
        [ProtoMember(8)]
        public string OauthClientSecret { get; set; }
        [ProtoMember(9)]
        public bool FollowRedirects { get; set; }
        [ProtoMember(10)]
        public bool AcceptAnyCertificate { get; set; }
        [ProtoMember(11)]
        public bool EnableCallLogs { get; set; }
    }
}
