/*
 * Decides whether two WebService DTOs describe the same service by comparing name, URL, binding,
 * connection flags, authentication settings, username and OAuth URL and client id, returning false
 * at the first difference.
 */
using Alrenex.Talvivex.Connector.SOAP.Persistence.Interfaces.DTO;

namespace Alrenex.Talvivex.Connector.SOAP.Api.Common
{
    internal class WebServiceComparer
    {
        /// <summary>
        /// Both arguments must be non-null, since the first property read would throw
        /// NullReferenceException.
        /// </summary>
        public static bool AreEquivalent(WebService a, WebService b)
        {
            if (a.Name != b.Name)
                return false;
            if (a.ServiceUrl != b.ServiceUrl)
                return false;
            if (a.BindingName != b.BindingName)
                return false;

            if (a.AcceptAnyCertificate != b.AcceptAnyCertificate)
                return false;
            if (a.FollowRedirects != b.FollowRedirects)
                return false;
            if (a.EnableCallLogs != b.EnableCallLogs)
                return false;

            // Password and OauthClientSecret are not among the compared fields, so entries
            // differing only in secrets count as equivalent.
            if (a.Authentication != b.Authentication)
                return false;
            if (a.StoreCredentials != b.StoreCredentials)
                return false;
            if (a.Username != b.Username)
                return false;

            if (a.OauthAuthorizationUrl != b.OauthAuthorizationUrl)
                return false;
            if (a.OauthClientId != b.OauthClientId)
                return false;

            return true;
        }
    }
}
