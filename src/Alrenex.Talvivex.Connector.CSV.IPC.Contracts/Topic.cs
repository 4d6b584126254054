/*
 * Protobuf contract describing how one topic is written to CSV files: encoding, separator, when to
 * begin a new file, which timestamp and status columns to write and how uncertain or bad values
 * are handled. The ProtoMember numbers are each field's identity on the wire, so they must stay as
 * they are when members are renamed or reordered.
 */
using System;
using System.Text;
using ProtoBuf;

namespace Alrenex.Talvivex.Connector.CSV.IPC.Contracts
{
    [ProtoContract]
    public class Topic 
	{
        [ProtoMember(1)]
        public int Id { get; set; }

		[ProtoMember(2)]
		public string Name { get; set; }

        /// <summary>
        /// If the topic definition has any significant changes, compared to the
        /// inbound data, then update version to trigger a re-build of inventory.
        /// </summary>
        [ProtoMember(3)]
        public Guid Version { get; set; }

        [ProtoMember(4)]
        public string FolderPath_Deprecated { get; set; }

        [ProtoMember(5)]
        public bool AddHeader { get; set; }

        [ProtoMember(6)]
        public TextEncodingType TextEncoding { get; set; }

        [ProtoMember(7)]
        public ValueSeparatorOptionType ValueSeparatorOption { get; set; }

        [ProtoMember(8)]
        public BeginNewFileOptionType BeginNewFileOption { get; set; }

        [ProtoMember(9)]
        public bool WriteSampleDateTimeUtc { get; set; }

        [ProtoMember(10)]
        public bool WriteSampleDateTimeLocal { get; set; }
        
        [ProtoMember(11)]
        public bool WriteValueTimestamp { get; set; }
        
        [ProtoMember(12)]
        public bool WriteValueStatus { get; set; }
        
        [ProtoMember(13)]
        public WriteValueOptionType WriteUncertainValueOption { get; set; }
        
        [ProtoMember(14)]
        public WriteValueOptionType WriteBadValueOption { get; set; }

        /// <summary>
        /// New topics default to not overwriting file content and to storage format 0.
        /// </summary>
        [ProtoMember(15)]
        public bool OverwriteFileContent { get; set; } = false;

        [ProtoMember(16)]
        public int LegacyStorageFormat { get; set; } = 0;

        /// <summary>
        /// Enum values travel as their ordinal numbers, so new options must be appended; inserting
        /// one earlier would shift, for example, Tab from 2 to 3 for stored topics.
        /// </summary>
        public enum TextEncodingType 
		{
			Ascii,
			Utf8,
			Utf16,
		}

		public enum ValueSeparatorOptionType 
		{
			Comma,
			Semicolon,
			Tab,
			CommaWithIndicator,
			SemicolonWithIndicator,
			CustomWithIndicator,
		}

		public enum BeginNewFileOptionType
		{
			EveryDay,
			EveryHour,
			Never
		}

        public enum WriteValueOptionType 
		{
			Ignore,
			WriteNull,
			WriteValue,
		}
	}
}
