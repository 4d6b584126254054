/*
 * Holds one parameter of a Method: its name, property name, type name, direction and three flags,
 * tied back to its Method through MethodId and the ForeignKey mapping.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace Alrenex.Talvivex.Connector.SOAP.Persistence.Interfaces.DTO
{
    public class MethodParam : BaseEntity
    {
        public string Name { get; set; } = null!;
        public string PropertyName { get; set; } = null!;
        public string TypeName { get; set; } = null!;
        public ParamDirectionType Direction { get; set; }
        public bool IsOptional { get; set; }
        public bool IsComplex { get; set; }
        public bool IsVirtual { get; set; }
        public int MethodId { get; set; }

        [ForeignKey("MethodId")]
        public Method Method { get; set; } = null!;

        /// <summary>
        /// An unset Direction defaults to In, the first member.
        /// </summary>
        public enum ParamDirectionType
        {
            In,
            Out,
            Result
        }
    }
}
