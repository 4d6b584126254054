/*
 * Body of a method call: credentials, a flag for storing them, and the parameter values.
 */
using System.Collections.Generic;

namespace Alrenex.Talvivex.Connector.SOAP.WebApi.Models
{
    public class MethodCallParams
    {
        public string Username { get; set; }
        public string Password { get; set; }
        public bool StoreCredentials { get; set; }
        public List<MethodParamValue> ParamValues { get; set; }
    }
}
