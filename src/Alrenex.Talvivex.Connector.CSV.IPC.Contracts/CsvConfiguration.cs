namespace Alrenex.Talvivex.Connector.CSV.IPC.Contracts
{
    /// <summary>
    /// Manage module specific configurations
    /// </summary>
    public class CsvConfiguration
    {
        /// <summary>
        /// Top level folder for all type of connector files.
        /// Each connector instance will store csv files in a sub folder to this top folder.
        /// </summary>
        public string CsvDataFolder { get; set; }

        /// <summary>
        /// Credentials used with the data folder when it is a network share; not serialized, as
        /// this class has no ProtoContract.
        /// </summary>
        public string UncUsername { get; set; }

        public string UncPassword { get; set; }
    }
}
