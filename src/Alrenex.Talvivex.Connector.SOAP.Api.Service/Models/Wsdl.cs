/*
 * Request body for parsing WSDL: a URL, inline parts, and the redirect and certificate flags.
 */
using System.Collections.Generic;

namespace Alrenex.Talvivex.Connector.SOAP.WebApi.Models
{
    public class Wsdl
    {
        public string WsdlUrl { get; set; }
        public List<WsdlPart> WsdlParts { get; set; }
        public bool FollowRedirects { get; set; }
        public bool AcceptAnyCertificate { get; set; }
    }
}
