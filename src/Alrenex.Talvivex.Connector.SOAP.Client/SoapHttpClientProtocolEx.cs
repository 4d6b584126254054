/*
 * A SOAP client protocol whose requests send the credential password as a bearer token instead of
 * standard network authentication.
 */
using System.ComponentModel;
using System.Net;
using System.Web.Services.Protocols;

namespace Alrenex.Talvivex.Connector.SOAP.Client
{
    [DesignerCategory("code")]
    public class SoapHttpClientProtocolEx : SoapHttpClientProtocol
    {
        protected override WebRequest GetWebRequest(System.Uri uri)
        {
            WebRequest request = base.GetWebRequest(uri);

            NetworkCredential networkCredentials = request.Credentials as NetworkCredential;

            if (networkCredentials != null)
                request.Headers.Add("Authorization", "Bearer " + networkCredentials.Password);

            // Credentials are cleared even when no header was added, for example when they are not
            // a single NetworkCredential.
            request.Credentials = null;
            return request;
        }
    }
}
