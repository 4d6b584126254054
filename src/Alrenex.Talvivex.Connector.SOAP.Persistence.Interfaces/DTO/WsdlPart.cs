/*
 * Stores one piece of WSDL content with its URL and an OrderNo, owned by a WebService through
 * WebServiceId.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace Alrenex.Talvivex.Connector.SOAP.Persistence.Interfaces.DTO
{
    public class WsdlPart : BaseEntity
    {
        public int OrderNo { get; set; }
        public string Url { get; set; } = null!;
        public string Content { get; set; } = null!;
        public int WebServiceId { get; set; }

        [ForeignKey("WebServiceId")]
        public WebService WebService { get; set; } = null!;
    }
}
