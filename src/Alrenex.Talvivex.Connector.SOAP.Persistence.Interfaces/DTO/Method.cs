/*
 * Holds one operation of a web service: its names, direction, an optional parameter list, and the
 * owning WebService linked through WebServiceId.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;

namespace Alrenex.Talvivex.Connector.SOAP.Persistence.Interfaces.DTO
{
    public class Method : BaseEntity
    {
        public string Name { get; set; }
        public string MethodName { get; set; }
        public virtual List<MethodParam>? Params { get; set; } = null!;
        public MethodDirection Direction { get; set; }
        public int WebServiceId { get; set; }

        [ForeignKey("WebServiceId")]
        public WebService WebService { get; set; } = null!;

        /// <summary>
        /// An unset Direction defaults to Input, the first member.
        /// </summary>
        public enum MethodDirection
        {
            Input,
            Output,
            Function
        }
    }
}
