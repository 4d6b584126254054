/*
 * A WebClient whose requests get a certificate validation setting, chosen once by the constructor
 * flag and applied to each request.
 */
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace Alrenex.Talvivex.Connector.SOAP.Client
{
    class SoapWebClient : WebClient
    {
        bool _acceptAnyCert;

        public SoapWebClient(bool acceptAnyCert)
        {
            _acceptAnyCert = acceptAnyCert;
        }

        protected override WebRequest GetWebRequest(System.Uri url)
        {
            // The cast needs an HTTP or HTTPS address; a request with any other scheme throws
            // InvalidCastException.
            var request = (HttpWebRequest)base.GetWebRequest(url);

            if(_acceptAnyCert)
                request.ServerCertificateValidationCallback = (object s, X509Certificate cert, X509Chain chain, SslPolicyErrors polErr) => true;

            return request;
        }
    }
}
