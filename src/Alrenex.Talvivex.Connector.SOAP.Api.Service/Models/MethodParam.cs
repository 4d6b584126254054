/*
 * Describes one method parameter: its property, display and SOAP names, its type name and
 * direction, and whether it is optional, complex or virtual.
 */
namespace Alrenex.Talvivex.Connector.SOAP.WebApi.Models
{
    public class MethodParam
    {
        public int id { get; set; }
        public string propertyName { get; set; }
        public string typeName { get; set; }
        public string name { get; set; }
        public string soapName { get; set; }
        public string direction { get; set; }
        public bool isOptional { get; set; }
        public bool isComplex { get; set; }
        public bool isVirtual { get; set; }
    }
}
