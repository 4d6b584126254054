/*
 * Outcome of a method call: a result code, a message and the output parameter values.
 */
using System.Collections.Generic;

namespace Alrenex.Talvivex.Connector.SOAP.WebApi.Models
{
    public class MethodCallResult
    {
        public int ResultCode { get; set; }
        public string ResultMessage { get; set; }
        public List<MethodParamValue> OutputValues { get; set; }
    }
}
