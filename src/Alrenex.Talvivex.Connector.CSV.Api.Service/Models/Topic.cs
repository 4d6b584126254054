namespace Alrenex.Talvivex.Connector.CSV.WebApi.Models
{
    /// <summary>
    /// Topic as seen by the client. The option strings must match the case-sensitive names in
    /// TopicConverter exactly, or the conversion throws.
    /// </summary>
    public class Topic
    {
        /// <summary>
        /// On PATCH this is overwritten by the id in the route.
        /// </summary>
        public int Id { get; set; }
        public string Name { get; set; }
        public string FolderPath { get; set; }
        public bool AddHeader { get; set; }
        // Options are ascii, utf8, utf16
        public string TextEncoding { get; set; }
        public bool WriteSampleDateTimeUtc { get; set; }
        public bool WriteSampleDateTimeLocal { get; set; }
        public bool WriteValueTimestamp { get; set; }
        public bool WriteValueStatus { get; set; }
        // Options are ignore, writeNull or writeValue
        public string WriteUncertainValueOption { get; set; }
        // Options are ignore or writeNull
        public string WriteBadValueOption { get; set; }
        // Options are everyDay, everyHour or never
        public string BeginNewFileOption { get; set; }
        // Options are comma, semicolon, tab, commaWithIndicator, semicolonWithIndicator
        public string ValueSeparatorOption { get; set; }
        public string CustomValueSeparator { get; set; }
        public int DeleteFilesOlderThanHours { get; set; }
        public bool OverwriteFileContent { get; set; }
        public int LegacyStorageFormat { get; set; }
    }
}
