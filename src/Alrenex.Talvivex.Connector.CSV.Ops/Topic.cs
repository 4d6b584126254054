using Alrenex.Talvivex.Common.Interfaces;
using System;
using System.Collections.Generic;

namespace Alrenex.Talvivex.Connector.CSV.Ops {
    /// <summary>
    /// A topic as the writer uses it: the output options copied from its stored template, the
    /// folder its files go to and the tags whose values make up each row, in column order.
    /// </summary>
    public class Topic {
        /// <summary>
        /// Same members and order as the stored and message forms of the options.
        /// </summary>
        public enum TextEncodingType {
            Ascii,
            Utf8,
            Utf16,
        }

        public enum ValueSeparatorOptionType {
            Comma,
            Semicolon,
            Tab,
            CommaWithIndicator,
            SemicolonWithIndicator,
            CustomWithIndicator,
        }

        public enum BeginNewFileOptionType {
            EveryDay,
            EveryHour,
            Never
        }

        public enum WriteValueOptionType {
            Ignore,
            WriteNull,
            WriteValue,
        }

        public int Id { get; set; }
        public string Name { get; set; }
        public Guid Version { get; set; }
        public string TopicFolder { get; set; }
        public bool AddHeader { get; set; }
        public TextEncodingType TextEncoding { get; set; }
        public BeginNewFileOptionType BeginNewFileOption { get; set; }
        public ValueSeparatorOptionType ValueSeparatorOption { get; set; }
        /// <summary>
        /// The separator used with CustomWithIndicator.
        /// </summary>
        public string CustomValueSeparator { get; set; }
        public bool WriteSampleDateTimeUtc { get; set; }
        public bool WriteSampleDateTimeLocal { get; set; }
        public bool WriteValueTimestamp { get; set; }
        public bool WriteValueStatus { get; set; }
        public WriteValueOptionType WriteUncertainValueOption { get; set; }
        public WriteValueOptionType WriteBadValueOption { get; set; }
        public bool OverwriteFileContent { get; set; }
        /// <summary>
        /// Carried with the topic; the writer has one format and does not read it.
        /// </summary>
        public int LegacyStorageFormat { get; set; }
        public List<Tag> Tags { get; set; }

        public ILogger Logger { get; private set; }
        public IWindowsUncShare UncShare { get; private set; }

        /// <summary>
        /// Hands the topic the logger and the share that its folder may live on.
        /// </summary>
        public void Init(ILogger logger, IWindowsUncShare uncShare) {
            Logger = logger;
            UncShare = uncShare;
        }
    }
}
