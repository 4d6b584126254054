namespace Alrenex.Talvivex.Common.IPC.Contracts
{
    /// <summary>
    /// Class representing a value object in the common IPC domain.
    /// </summary>
    public class ValueObject
    {
        /// <summary>
        /// Gets or sets the value data point identifier.
        /// </summary>
        public int ValueId { get; set; }

        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        public object Value { get; set; }

        /// <summary>
        /// Gets or sets the timestamp.
        /// </summary>
        public long Timestamp { get; set; }

        /// <summary>
        /// Gets or sets the status code.
        /// </summary>
        public uint StatusCode { get; set; }
    }
}
