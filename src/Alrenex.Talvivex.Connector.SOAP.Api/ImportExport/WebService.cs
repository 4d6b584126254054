/*
 * Import/export form of a web service. It holds the endpoint, binding, authentication mode and
 * credentials, OAuth settings, connection and call-log flags, and its WSDL parts and topics as
 * nested arrays.
 */
namespace Alrenex.Talvivex.Connector.SOAP.Api.ImportExport
{
	public class WebService
	{
		public string Name { get; set; }
		public string ServiceUrl { get; set; }
		public string BindingName { get; set; }
		public string Authentication { get; set; }
		public string Username { get; set; }
		public string Password { get; set; }
		public bool StoreCredentials { get; set; }
		public bool AcceptAnyCertificate { get; set; }
		public bool FollowRedirects { get; set; }
		public bool EnableCallLogs { get; set; }
		public string OauthAuthorizationUrl { get; set; }
		public string OauthClientId { get; set; }
		public string OauthClientSecret { get; set; }

		public virtual WsdlPart[] WsdlParts { get; set; }
		public virtual Topic[] Topics { get; set; }
	}
}
