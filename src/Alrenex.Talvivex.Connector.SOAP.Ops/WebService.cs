using System.Collections.Generic;

namespace Alrenex.Talvivex.Connector.SOAP.Ops
{
    /// <summary>
    /// A stored web service as the data sink uses it. Password and OauthClientSecret are in their
    /// stored (encrypted, Base64) form.
    /// </summary>
    public class WebService
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string BindingName { get; set; }
        public string ServiceUrl { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string OauthAuthorizationUrl { get; set; }
        public string OauthClientId { get; set; }
        public string OauthClientSecret { get; set; }
        public AuthenticationType Authentication { get; set; }
        public bool FollowRedirects { get; set; }
        public bool AcceptInvalidCertificates { get; set; }
        public bool EnableCallLogs { get; set; }
        public List<WsdlPart> WsdlParts { get; set; }

        public enum AuthenticationType
        {
            None,
            Basic,
            OAuth
        }
    }
}
