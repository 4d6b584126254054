/*
 * Outcome of parsing WSDL: a result code, a message and the web services found.
 */
using System.Collections.Generic;

namespace Alrenex.Talvivex.Connector.SOAP.WebApi.Models
{
    public class WsdlResult
    {
        public int ResultCode { get; set; }
        public string ResultMessage { get; set; }
        public List<WebService> WebServices { get; set; }
    }
}
