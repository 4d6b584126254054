/*
 * Pairs a numeric code and a message with a list of services; nothing here checks or fills them.
 */
using System.Collections.Generic;

namespace Alrenex.Talvivex.Connector.SOAP.Client
{
    public class WebServiceResult
    {
        public int ResultCode { get; set; }
        public string ResultMessage { get; set; }
        public List<WebService> WebServices { get; set; }
    }
}
