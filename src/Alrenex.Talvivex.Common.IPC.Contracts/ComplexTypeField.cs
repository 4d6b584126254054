/*
 * Describes one field of a complex type: the type id of its value, its name, and whether it may be
 * left out.
 */
namespace Alrenex.Talvivex.Common.IPC.Contracts
{
    public class ComplexTypeField
    {
        public DataValue.TypeId TypeId { get; set; }
        public string Name { get; set; }
        public bool IsOptional { get; set; }
    }
}
