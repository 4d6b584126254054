/*
 * Import/export form of a method parameter. Id stays null when exported without includeAll, and
 * Direction holds the enum member name as text.
 */
namespace Alrenex.Talvivex.Connector.SOAP.Api.ImportExport
{
    public class Tag
    {
        public int? Id { get; set; }
        public string Name { get; set; }
        public string PropertyName { get; set; }
        public string TypeName { get; set; }
        public string Direction { get; set; }
        public bool IsOptional { get; set; }
        public bool IsComplex { get; set; }
        public bool IsVirtual { get; set; }
    }
}
