/*
 * Holds the OAuth configuration: whether OAuth is on, how strongly it is preferred, and the
 * provider's endpoint URLs and client credentials.
 */
namespace Alrenex.Talvivex.Common.Identity
{
    /// <summary>
    /// None is 0, so it is the default value of Preference in a newly created OauthSettings.
    /// </summary>
    public enum OAuthPreferenceType
    {
        None,
        Preferred,
        Mandatory
    }
    public class OauthSettings
    {
        public bool IsEnabled { get; set; }
        public OAuthPreferenceType Preference { get; set; }
        public string Name { get; set; }
        public string ConfigurationUrl { get; set; }
        public string IssuerUrl { get; set; }
        public string AuthorizationUrl { get; set; }
        public string TokenUrl { get; set; }
        public string EndSessionUrl { get; set; }
        public string JwksUrl { get; set; }
        public string RedirectSignInUrl { get; set; }
        public string RedirectSignOutUrl { get; set; }
        public string BackChannelLogoutUrl { get; set; }
        public string ClientId { get; set; }
        public string ClientSecret { get; set; }
    }
}
