/*
 * JSON model of a web service. It holds the service's WSDL parts, endpoint URL and binding name,
 * and flags for certificates, redirects and call logging. It also holds an authentication setting
 * with basic and OAuth credential fields, a flag for storing credentials, and the service's
 * methods.
 */
using System.Collections.Generic;

namespace Alrenex.Talvivex.Connector.SOAP.WebApi.Models
{
    public class WebService
    {
        public int id { get; set; }
        public string name { get; set; }
        public List<WsdlPart> wsdlParts { get; set; }
        public string serviceUrl { get; set; }
        public bool acceptAnyCertificate { get; set; }
        public bool followRedirects { get; set; }
        public bool enableCallLogs { get; set; }
        public string bindingName { get; set; }
        public string authentication { get; set; }
        public string username { get; set; }
        public string password { get; set; }
        public string oauthAuthorizationUrl { get; set; }
        public string oauthClientId { get; set; }
        public string oauthClientSecret { get; set; }
        public bool storeCredentials { get; set; }
        public List<Method> methods { get; set; }
    }
}
