namespace Alrenex.Talvivex.Common.IPC.Contracts
{
    /// <summary>
    /// Provides the type definition (<see cref="ComplexTypeDefinition"/>) and values (<see cref="FieldValues"/>) to construct a complex value.
    /// The type definition describes the type of each field in the complex type.
    /// For Null fields the value at the corresponding index should be null.
    /// In a <see cref="ComplexValue"/> instance the length of the <see cref="FieldValues"/> array
    /// must always be the same as the length of the <see cref="ComplexTypeDefinition.Fields"/> array.
    /// </summary>
    public class ComplexValue
    {
        /// <summary>
        /// numFields should equal TypeDefinition.Fields.Length; the slots start null, which also
        /// marks a Null field.
        /// </summary>
        public ComplexValue(int numFields)
        {
            this.FieldValues = new object[numFields];
        }

        public ComplexTypeDefinition TypeDefinition { get; set; }

        /// <summary>
        /// FieldValues is matched to the definition by index, so reordering either array breaks the
        /// pairing; replacing it with an array of another length breaks the rule in the summary.
        /// </summary>
        public object[] FieldValues { get; set; }
    }
}
