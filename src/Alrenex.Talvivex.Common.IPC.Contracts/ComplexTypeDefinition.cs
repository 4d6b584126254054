/*
 * Holds the ordered field descriptions of a complex type in an array whose length is fixed at
 * construction, with each slot starting as null.
 */
namespace Alrenex.Talvivex.Common.IPC.Contracts
{
    public class ComplexTypeDefinition
    {
        public ComplexTypeDefinition(int numFields)
        {
            this.Fields = new ComplexTypeField[numFields];
        }

        public ComplexTypeField[] Fields { get; set; }
    }
}
