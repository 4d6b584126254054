/*
 * Value for one parameter, keyed by id and property name, held as text.
 */
namespace Alrenex.Talvivex.Connector.SOAP.WebApi.Models
{
    public class MethodParamValue
    {
        public int Id { get; set; }
        public string PropertyName { get; set; }
        public string Value { get; set; }
    }
}
