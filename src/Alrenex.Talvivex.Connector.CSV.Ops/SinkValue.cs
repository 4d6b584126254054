namespace Alrenex.Talvivex.Connector.CSV.Ops {
    /// <summary>
    /// A received value, decoded. Status follows the OPC convention: the top two bits are 00 for
    /// good, 01 for uncertain and 10 (or 11) for bad.
    /// </summary>
    public class SinkValue {
        public int Id { get; set; }
        public object Value { get; set; }
        public uint Status { get; set; }
        /// <summary>
        /// DateTime ticks of the value as the source stamped it; 0 when not set.
        /// </summary>
        public long Timestamp { get; set; }

        public static bool IsGoodValue(uint status) => (status & 0xC0000000) == 0;
        public static bool IsUncertainValue(uint status) => (status & 0xC0000000) == 0x40000000;
        public static bool IsBadValue(uint status) => (status & 0x80000000) != 0;
    }
}
