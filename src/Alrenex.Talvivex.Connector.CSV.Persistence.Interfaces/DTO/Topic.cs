/*
 * Describes the stored configuration of one topic. It is a named record with a Guid version, built
 * on the integer key from BaseEntity. It gathers the folder, text encoding, header and timestamp
 * columns, value-quality handling, file rollover and value-separator options used when writing
 * content. The nested enums list the allowed choices for those settings.
 */
using System;

namespace Alrenex.Talvivex.Connector.CSV.Persistence.Interfaces.DTO
{
    public class Topic : BaseEntity
    {

        #region Enums

        public enum BeginNewFileOptionType
        {
            EveryDay,
            EveryHour,
            Never
        }

        public enum TextEncodingType
        {
            Ascii,
            Utf8,
            Utf16
        }

        public enum ValueSeparatorOptionType
        {
            Comma,
            Semicolon,
            Tab,
            CommaWithIndicator,
            SemicolonWithIndicator,
            CustomWithIndicator
        }

        public enum WriteValueOptionType
        {
            Ignore,
            WriteNull,
            WriteValue
        }

        #endregion


        #region Public Properties

        /// <summary>
        /// The display name
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The DB version
        /// </summary>
        public Guid Version { get; set; }

        public string FolderPath { get; set; }

        /// <summary>
        /// The text encoding to use when writing content
        /// </summary>
        public TextEncodingType TextEncoding { get; set; }

        public bool AddHeader { get; set; }

        public bool WriteSampleDateTimeUtc { get; set; }

        public bool WriteSampleDateTimeLocal { get; set; }

        public bool WriteValueTimestamp { get; set; }

        public bool WriteValueStatus { get; set; }

        /// <summary>
        /// Uncertain and bad values are set separately, and each takes one of the three
        /// WriteValueOptionType choices.
        /// </summary>
        public WriteValueOptionType WriteUncertainValueOption { get; set; }

        public WriteValueOptionType WriteBadValueOption { get; set; }

        public BeginNewFileOptionType BeginNewFileOption { get; set; }

        public ValueSeparatorOptionType ValueSeparatorOption { get; set; }
        /// <summary>
        /// Sits next to ValueSeparatorOption, whose CustomWithIndicator member is the only choice
        /// named custom.
        /// </summary>
        public string CustomValueSeparator { get; set; }
        /// <summary>
        /// As an int this defaults to 0 when unset, and no range is checked here.
        /// </summary>
        public int DeleteFilesOlderThanHours { get; set; }
        public bool OverwriteFileContent { get; set; }
        public int LegacyStorageFormat { get; set; }

        #endregion
    }
}
