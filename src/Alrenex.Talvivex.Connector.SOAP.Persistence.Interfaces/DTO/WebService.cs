/*
 * Holds a stored web service definition: endpoint and binding, authentication choice with optional
 * credentials and OAuth settings, connection flags, and the WsdlParts and Methods that point back
 * to it by WebServiceId.
 */
using System.Collections.Generic;

namespace Alrenex.Talvivex.Connector.SOAP.Persistence.Interfaces.DTO
{
    public class WebService : BaseEntity
    {
        public string Name { get; set; } = null!;
        public string ServiceUrl { get; set; } = null!;
        public string BindingName { get; set; } = null!;
        public AuthenticationType Authentication { get; set; }
        /// <summary>
        /// Nullable, so a service may carry no credentials.
        /// </summary>
        public string? Username { get; set; }
        public string? Password { get; set; }
        public bool StoreCredentials { get; set; }
        public bool AcceptAnyCertificate { get; set; }
        public bool FollowRedirects { get; set; }
        public bool EnableCallLogs { get; set; }
        public string? OauthAuthorizationUrl { get; set; }
        public string? OauthClientId { get; set; }
        public string? OauthClientSecret { get; set; }
        public virtual List<WsdlPart> WsdlParts { get; set; } = null!;
        public virtual List<Method> Methods { get; set; } = null!;

        /// <summary>
        /// If these are stored as numbers, reordering members changes what saved rows mean.
        /// </summary>
        public enum AuthenticationType
        {
            None,
            Basic,
            OAuth
        }
    }
}
