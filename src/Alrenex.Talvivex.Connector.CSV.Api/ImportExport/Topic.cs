/*
 * Flat, serializable shape of a CSV topic for JSON import and export. Enum settings are kept as
 * text, so the JSON carries their names, and Id is nullable, so it is left out of exports unless
 * requested. Converter copies most of these fields to and from the stored DTO.
 */
namespace Alrenex.Talvivex.Connector.CSV.Api.ImportExport
{
    public class Topic
    {
        public int? Id { get; set; }
        public string Name { get; set; }
        public string FolderPath { get; set; }
        public string TextEncoding { get; set; }
        public bool AddHeader { get; set; }
        public bool WriteSampleDateTimeUtc { get; set; }
        public bool WriteSampleDateTimeLocal { get; set; }
        public bool WriteValueTimestamp { get; set; }
        public bool WriteValueStatus { get; set; }
        public string WriteUncertainValueOption { get; set; }
        public string WriteBadValueOption { get; set; }
        public string BeginNewFileOption { get; set; }
        public string ValueSeparatorOption { get; set; }
        /// <summary>
        /// Converter copies neither this field nor DeleteFilesOlderThanHours. On export they appear
        /// as absent and 0; on import their values are dropped.
        /// </summary>
        public string CustomValueSeparator { get; set; }
        public int DeleteFilesOlderThanHours { get; set; }
        public bool OverwriteFileContent { get; set; }
        public int LegacyStorageFormat { get; set; }
    }
}
