/*
 * JSON model of one web service method: its ids, names, access, parameters and the id of its web
 * service.
 */
using System.Collections.Generic;

namespace Alrenex.Talvivex.Connector.SOAP.WebApi.Models
{
    public class Method
    {
        public int id { get; set; }
        public string name { get; set; }
        public string methodName { get; set; }
        public string access { get; set; }
        public List<MethodParam> methodParams { get; set; }
        public int webServiceId { get; set; }
    }
}
