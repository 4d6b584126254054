/*
 * Converts topic settings between the stored DTO (Persistence.Interfaces.DTO.Topic), the contract
 * Topic, Ops.Topic and DataTopic. Stored topics reach the contract through DtoToContract and go
 * back through ContractToDTO, which updates an existing DTO in place. ContractToApiModel and
 * FromDTO both produce Ops.Topic. ToDataTopic builds a DataTopic from a contract topic, and
 * FromDataTopic builds an Ops.Topic from a DataTopic plus file settings passed in as arguments. In
 * the four mapping methods, each enum field is translated member by member in a switch whose
 * default throws System.Exception, so an unmapped value stops the conversion. All methods are
 * static and share no state.
 */
using System;
using System.Collections.Generic;
using Alrenex.Talvivex.Connector.CSV.IPC.Contracts;
using Alrenex.Talvivex.Common.IPC.Contracts;
namespace Alrenex.Talvivex.Connector.CSV.Api.Common;
/// <summary>
/// Topic without a qualifier resolves through the using directives for the contract namespaces.
/// Ops.Topic and Persistence.Interfaces.DTO.Topic are always written out in full because each form
/// declares its own Topic type with nested enums of the same names.
/// </summary>
public class TopicConverter
{
    public static List<Topic> DtoToContract(List<Persistence.Interfaces.DTO.Topic>? dtos)
    {
        // A null list yields null rather than an empty list, so callers must check for null.
        if(dtos == null) return null!;
        var contractTopics = new List<Topic>();
        // Each element goes through the single-item overload. A null element therefore becomes a
        // null entry in the result, and an unmapped enum in any element throws out of the loop, so
        // no partial list is returned.
        foreach(var t in dtos) contractTopics.Add(DtoToContract(t));
        return contractTopics;
    }

    /// <summary>
    /// Maps a stored topic to the message form; an enum value with no case here throws instead of
    /// being silently defaulted.
    /// </summary>
    public static Topic DtoToContract(Persistence.Interfaces.DTO.Topic dto)
    {
        // The null-forgiving operator only silences the compiler warning. A null DTO still gives a
        // null result, even though the return type is declared non-nullable.
        if(dto == null) return null!;
        var topic = new Topic();
        // Id, Name, Version and AddHeader have the same types on both sides and are copied as they
        // are. Only the enum fields below need translating.
        topic.Id = dto.Id;
        topic.Name = dto.Name;
        topic.Version = dto.Version;
        topic.AddHeader = dto.AddHeader;
        // The DTO and contract enums are separate types, so each member is matched by name rather
        // than cast. A cast would depend on both enums keeping the same numeric values, while this
        // switch keeps working if either side reorders its members.
        switch(dto.TextEncoding)
        {
            case Persistence.Interfaces.DTO.Topic.TextEncodingType.Utf16: topic.TextEncoding = Topic.TextEncodingType.Utf16; break;
            case Persistence.Interfaces.DTO.Topic.TextEncodingType.Ascii: topic.TextEncoding = Topic.TextEncodingType.Ascii; break;
            case Persistence.Interfaces.DTO.Topic.TextEncodingType.Utf8: topic.TextEncoding = Topic.TextEncodingType.Utf8; break;
            default: throw new Exception("Invalid DTO topic text encoding value.");
        }
        // Each of the six listed separator members has a counterpart, including
        // CustomWithIndicator. Only a value outside the declared members, such as an integer cast
        // into the enum, reaches the default and throws.
        switch(dto.ValueSeparatorOption)
        {
            case Persistence.Interfaces.DTO.Topic.ValueSeparatorOptionType.Comma: topic.ValueSeparatorOption = Topic.ValueSeparatorOptionType.Comma; break;
            case Persistence.Interfaces.DTO.Topic.ValueSeparatorOptionType.Semicolon: topic.ValueSeparatorOption = Topic.ValueSeparatorOptionType.Semicolon; break;
            case Persistence.Interfaces.DTO.Topic.ValueSeparatorOptionType.Tab: topic.ValueSeparatorOption = Topic.ValueSeparatorOptionType.Tab; break;
            case Persistence.Interfaces.DTO.Topic.ValueSeparatorOptionType.CommaWithIndicator: topic.ValueSeparatorOption = Topic.ValueSeparatorOptionType.CommaWithIndicator; break;
            case Persistence.Interfaces.DTO.Topic.ValueSeparatorOptionType.SemicolonWithIndicator: topic.ValueSeparatorOption = Topic.ValueSeparatorOptionType.SemicolonWithIndicator; break;
            case Persistence.Interfaces.DTO.Topic.ValueSeparatorOptionType.CustomWithIndicator: topic.ValueSeparatorOption = Topic.ValueSeparatorOptionType.CustomWithIndicator; break;
            default: throw new Exception("Invalid DTO topic value separator option value.");
        }
        // Never, EveryHour and EveryDay are the only accepted values. Anything else throws before
        // the uncertain and bad value options are even read.
        switch(dto.BeginNewFileOption)
        {
            case Persistence.Interfaces.DTO.Topic.BeginNewFileOptionType.Never: topic.BeginNewFileOption = Topic.BeginNewFileOptionType.Never; break;
            case Persistence.Interfaces.DTO.Topic.BeginNewFileOptionType.EveryHour: topic.BeginNewFileOption = Topic.BeginNewFileOptionType.EveryHour; break;
            case Persistence.Interfaces.DTO.Topic.BeginNewFileOptionType.EveryDay: topic.BeginNewFileOption = Topic.BeginNewFileOptionType.EveryDay; break;
            default: throw new Exception("Invalid DTO topic begin-new-file option value.");
        }
        // The uncertain and bad value options share the WriteValueOptionType enum. As a result,
        // the same stored value, WriteValue, passes this switch but is rejected by the next one.
        switch(dto.WriteUncertainValueOption)
        {
            case Persistence.Interfaces.DTO.Topic.WriteValueOptionType.Ignore : topic.WriteUncertainValueOption = Topic.WriteValueOptionType.Ignore; break;
            case Persistence.Interfaces.DTO.Topic.WriteValueOptionType.WriteNull: topic.WriteUncertainValueOption = Topic.WriteValueOptionType.WriteNull; break;
            case Persistence.Interfaces.DTO.Topic.WriteValueOptionType.WriteValue: topic.WriteUncertainValueOption = Topic.WriteValueOptionType.WriteValue; break;
            default: throw new Exception("Invalid DTO topic uncertain value write option value.");
        }
        switch(dto.WriteBadValueOption)
        {
            // Only Ignore and WriteNull are accepted for bad values; a stored WriteValue
            // throws here, unlike the uncertain-value option.
            case Persistence.Interfaces.DTO.Topic.WriteValueOptionType.Ignore : topic.WriteBadValueOption = Topic.WriteValueOptionType.Ignore; break;
            case Persistence.Interfaces.DTO.Topic.WriteValueOptionType.WriteNull: topic.WriteBadValueOption = Topic.WriteValueOptionType.WriteNull; break;
            default: throw new Exception("Invalid DTO topic bad value write option value.");
        }
        // These flags and the storage format are copied without validation. They are assigned only
        // after all five switches have succeeded.
        topic.WriteSampleDateTimeUtc = dto.WriteSampleDateTimeUtc;
        topic.WriteSampleDateTimeLocal = dto.WriteSampleDateTimeLocal;
        topic.WriteValueTimestamp = dto.WriteValueTimestamp;
        topic.WriteValueStatus = dto.WriteValueStatus;
        topic.OverwriteFileContent = dto.OverwriteFileContent;
        // CustomValueSeparator and DeleteFilesOlderThanHours are not copied, so the message form
        // never carries them from this method.
        topic.LegacyStorageFormat = dto.LegacyStorageFormat;
        // A new contract object is returned, and the DTO passed in is not modified.
        return topic;
    }

    /// <summary>
    /// Writes message settings into an existing stored object in place; Id is left as it was, so
    /// the stored identity survives the update.
    /// </summary>
    public static void ContractToDTO(Topic topic, Persistence.Interfaces.DTO.Topic dto)
    {
        // Neither argument is null-checked, so a null topic or dto throws on this first
        // assignment. Fields are written in order. If, for example, the value separator switch
        // throws, Name, Version, FolderPath, AddHeader and TextEncoding have already been
        // overwritten on the dto, and the later fields keep their old values.
        dto.Name = topic.Name;
        dto.Version = topic.Version;
        // The folder path is always cleared on update, whatever the stored object held before.
        dto.FolderPath = null;
        dto.AddHeader = topic.AddHeader;
        // The method only changes the object in memory; nothing is saved here. For example, a
        // contract TextEncoding of Utf8 sets the DTO's Utf8 member, and that change is persisted
        // only when the caller saves the dto.
        switch(topic.TextEncoding)
        {
            case Topic.TextEncodingType.Utf16: dto.TextEncoding = Persistence.Interfaces.DTO.Topic.TextEncodingType.Utf16; break;
            case Topic.TextEncodingType.Ascii: dto.TextEncoding = Persistence.Interfaces.DTO.Topic.TextEncodingType.Ascii; break;
            case Topic.TextEncodingType.Utf8: dto.TextEncoding = Persistence.Interfaces.DTO.Topic.TextEncodingType.Utf8; break;
            // This message says DTO although the value read here comes from the message form.
            default: throw new Exception("Invalid DTO topic text encoding value.");
        }
        // CustomWithIndicator is written back, but this method never assigns the custom separator
        // character itself. Whatever separator the dto already held therefore stays in place
        // alongside the new option.
        switch(topic.ValueSeparatorOption)
        {
            case Topic.ValueSeparatorOptionType.Comma: dto.ValueSeparatorOption = Persistence.Interfaces.DTO.Topic.ValueSeparatorOptionType.Comma; break;
            case Topic.ValueSeparatorOptionType.Semicolon: dto.ValueSeparatorOption = Persistence.Interfaces.DTO.Topic.ValueSeparatorOptionType.Semicolon; break;
            case Topic.ValueSeparatorOptionType.Tab: dto.ValueSeparatorOption = Persistence.Interfaces.DTO.Topic.ValueSeparatorOptionType.Tab; break;
            case Topic.ValueSeparatorOptionType.CommaWithIndicator: dto.ValueSeparatorOption = Persistence.Interfaces.DTO.Topic.ValueSeparatorOptionType.CommaWithIndicator; break;
            case Topic.ValueSeparatorOptionType.SemicolonWithIndicator: dto.ValueSeparatorOption = Persistence.Interfaces.DTO.Topic.ValueSeparatorOptionType.SemicolonWithIndicator; break;
            case Topic.ValueSeparatorOptionType.CustomWithIndicator: dto.ValueSeparatorOption = Persistence.Interfaces.DTO.Topic.ValueSeparatorOptionType.CustomWithIndicator; break;
            default: throw new Exception("Invalid topic value separator option value.");
        }
        // The begin-new-file mapping accepts the same three members as the reverse direction in
        // DtoToContract. A round trip through both methods therefore keeps this value unchanged.
        switch(topic.BeginNewFileOption)
        {
            case Topic.BeginNewFileOptionType.Never: dto.BeginNewFileOption = Persistence.Interfaces.DTO.Topic.BeginNewFileOptionType.Never; break;
            case Topic.BeginNewFileOptionType.EveryHour: dto.BeginNewFileOption = Persistence.Interfaces.DTO.Topic.BeginNewFileOptionType.EveryHour; break;
            case Topic.BeginNewFileOptionType.EveryDay: dto.BeginNewFileOption = Persistence.Interfaces.DTO.Topic.BeginNewFileOptionType.EveryDay; break;
            default: throw new Exception("Invalid topic begin-new-file option value.");
        }
        switch(topic.WriteUncertainValueOption)
        {
            case Topic.WriteValueOptionType.Ignore : dto.WriteUncertainValueOption = Persistence.Interfaces.DTO.Topic.WriteValueOptionType.Ignore; break;
            case Topic.WriteValueOptionType.WriteNull: dto.WriteUncertainValueOption = Persistence.Interfaces.DTO.Topic.WriteValueOptionType.WriteNull; break;
            case Topic.WriteValueOptionType.WriteValue: dto.WriteUncertainValueOption = Persistence.Interfaces.DTO.Topic.WriteValueOptionType.WriteValue; break;
            default: throw new Exception("Invalid DTO topic uncertain value write option value.");
        }
        switch(topic.WriteBadValueOption)
        {
            // As with reading, a WriteValue option for bad values is rejected, so it can never
            // reach storage through this path.
            case Topic.WriteValueOptionType.Ignore : dto.WriteBadValueOption = Persistence.Interfaces.DTO.Topic.WriteValueOptionType.Ignore; break;
            case Topic.WriteValueOptionType.WriteNull: dto.WriteBadValueOption = Persistence.Interfaces.DTO.Topic.WriteValueOptionType.WriteNull; break;
            default: throw new Exception("Invalid DTO topic bad value write option value.");
        }
        // These flags overwrite the stored values with no merge. A false in the contract replaces
        // a true in storage.
        dto.WriteSampleDateTimeUtc = topic.WriteSampleDateTimeUtc;
        dto.WriteSampleDateTimeLocal = topic.WriteSampleDateTimeLocal;
        dto.WriteValueTimestamp = topic.WriteValueTimestamp;
        dto.WriteValueStatus = topic.WriteValueStatus;
        dto.OverwriteFileContent = topic.OverwriteFileContent;
        dto.LegacyStorageFormat = topic.LegacyStorageFormat;
    }

    /// <summary>
    /// Builds an empty data topic with string generics and no data points; only identity, name and
    /// version are carried over.
    /// </summary>
    public static DataTopic ToDataTopic(Topic topic)
    {
        // There is no null check here. A null topic throws when Id is read, unlike the mapping
        // methods above, which return null.
        return new DataTopic
        {
            Id = topic.Id,
            Name = topic.Name,
            Version = topic.Version,
            Generics = DataTopic.GenericsType.Generic,
            DataPoints = new List<DataPoint>()
        };
    }

    /// <summary>
    /// All file-writing settings come from the parameters rather than from the data topic, which
    /// supplies only Id, Name and Version; Tags starts empty.
    /// </summary>
    public static Ops.Topic FromDataTopic(DataTopic dataTopic, string topicFolder, bool addHeader, Ops.Topic.TextEncodingType textEncoding, Ops.Topic.BeginNewFileOptionType beginNewFileOption, Ops.Topic.ValueSeparatorOptionType valueSeparatorOption, bool writeSampleDateTimeUtc, bool writeSampleDateTimeLocal, bool writeValueTimestamp, bool writeValueStatus, Ops.Topic.WriteValueOptionType writeUncertainValueOption, Ops.Topic.WriteValueOptionType writeBadValueOption, bool overwriteFileContent, int legacyStorageFormat)
    {
        // dataTopic is dereferenced without a check, and its Generics and DataPoints are ignored.
        // For example, passing addHeader true gives a topic with AddHeader true no matter which
        // topic the DataTopic was built from.
        return new Ops.Topic
        {
            Id = dataTopic.Id,
            Name = dataTopic.Name,
            Version = dataTopic.Version,
            TopicFolder = topicFolder,
            AddHeader = addHeader,
            TextEncoding = textEncoding,
            BeginNewFileOption = beginNewFileOption,
            ValueSeparatorOption = valueSeparatorOption,
            WriteSampleDateTimeUtc = writeSampleDateTimeUtc,
            WriteSampleDateTimeLocal = writeSampleDateTimeLocal,
            WriteValueTimestamp = writeValueTimestamp,
            WriteValueStatus = writeValueStatus,
            OverwriteFileContent = overwriteFileContent,
            LegacyStorageFormat = legacyStorageFormat,
            WriteUncertainValueOption = writeUncertainValueOption,
            WriteBadValueOption = writeBadValueOption,
            Tags = new List<Ops.Tag>()
        };
    }


    /// <summary>
    /// Maps the message form to the working form; returns null for null input, and TopicFolder and
    /// Tags stay at their defaults.
    /// </summary>
    public static Ops.Topic ContractToApiModel(Topic contractTopic)
    {
        // As in the other mapping methods, null gives null, and the return type does not show
        // this.
        if(contractTopic == null) return null!;
        var topic = new Ops.Topic();
        topic.Id = contractTopic.Id;
        topic.Name = contractTopic.Name;
        topic.Version = contractTopic.Version;
        topic.AddHeader = contractTopic.AddHeader;
        // This maps straight from the contract enums to the Ops enums. A contract topic does not
        // need to pass through the DTO form to become an Ops.Topic.
        switch(contractTopic.TextEncoding)
        {
            case Topic.TextEncodingType.Utf16: topic.TextEncoding = Ops.Topic.TextEncodingType.Utf16; break;
            case Topic.TextEncodingType.Ascii: topic.TextEncoding = Ops.Topic.TextEncodingType.Ascii; break;
            case Topic.TextEncodingType.Utf8: topic.TextEncoding = Ops.Topic.TextEncodingType.Utf8; break;
            default: throw new Exception("Invalid DTO topic text encoding value.");
        }
        // CustomWithIndicator maps through here as well. Ops.Topic gets no custom separator
        // character from this method, though, because the contract fields copied below do not
        // include one.
        switch(contractTopic.ValueSeparatorOption)
        {
            case Topic.ValueSeparatorOptionType.Comma: topic.ValueSeparatorOption = Ops.Topic.ValueSeparatorOptionType.Comma; break;
            case Topic.ValueSeparatorOptionType.Semicolon: topic.ValueSeparatorOption = Ops.Topic.ValueSeparatorOptionType.Semicolon; break;
            case Topic.ValueSeparatorOptionType.Tab: topic.ValueSeparatorOption = Ops.Topic.ValueSeparatorOptionType.Tab; break;
            case Topic.ValueSeparatorOptionType.CommaWithIndicator: topic.ValueSeparatorOption = Ops.Topic.ValueSeparatorOptionType.CommaWithIndicator; break;
            case Topic.ValueSeparatorOptionType.SemicolonWithIndicator: topic.ValueSeparatorOption = Ops.Topic.ValueSeparatorOptionType.SemicolonWithIndicator; break;
            case Topic.ValueSeparatorOptionType.CustomWithIndicator: topic.ValueSeparatorOption = Ops.Topic.ValueSeparatorOptionType.CustomWithIndicator; break;
            default: throw new Exception("Invalid topic value separator option value.");
        }
        switch(contractTopic.BeginNewFileOption)
        {
            case Topic.BeginNewFileOptionType.Never: topic.BeginNewFileOption = Ops.Topic.BeginNewFileOptionType.Never; break;
            case Topic.BeginNewFileOptionType.EveryHour: topic.BeginNewFileOption = Ops.Topic.BeginNewFileOptionType.EveryHour; break;
            case Topic.BeginNewFileOptionType.EveryDay: topic.BeginNewFileOption = Ops.Topic.BeginNewFileOptionType.EveryDay; break;
            default: throw new Exception("Invalid topic begin-new-file option value.");
        }
        // WriteValue is accepted for uncertain values, so an uncertain sample can be written as
        // is. The bad value switch that follows allows only two options.
        switch(contractTopic.WriteUncertainValueOption)
        {
            case Topic.WriteValueOptionType.Ignore : topic.WriteUncertainValueOption = Ops.Topic.WriteValueOptionType.Ignore; break;
            case Topic.WriteValueOptionType.WriteNull: topic.WriteUncertainValueOption = Ops.Topic.WriteValueOptionType.WriteNull; break;
            case Topic.WriteValueOptionType.WriteValue: topic.WriteUncertainValueOption = Ops.Topic.WriteValueOptionType.WriteValue; break;
            default: throw new Exception("Invalid topic uncertain value write option value.");
        }
        switch(contractTopic.WriteBadValueOption)
        {
            case Topic.WriteValueOptionType.Ignore : topic.WriteBadValueOption = Ops.Topic.WriteValueOptionType.Ignore; break;
            case Topic.WriteValueOptionType.WriteNull: topic.WriteBadValueOption = Ops.Topic.WriteValueOptionType.WriteNull; break;
            // Bad values accept only Ignore and WriteNull, matching the rule applied in the
            // other conversions.
            default: throw new Exception("Invalid topic bad value write option value.");
        }
        // These assignments run only after all five switches have succeeded. A returned Ops.Topic
        // therefore always has every enum field mapped from the input.
        topic.WriteSampleDateTimeUtc = contractTopic.WriteSampleDateTimeUtc;
        topic.WriteSampleDateTimeLocal = contractTopic.WriteSampleDateTimeLocal;
        topic.WriteValueTimestamp = contractTopic.WriteValueTimestamp;
        topic.WriteValueStatus = contractTopic.WriteValueStatus;
        topic.OverwriteFileContent = contractTopic.OverwriteFileContent;
        topic.LegacyStorageFormat = contractTopic.LegacyStorageFormat;
        return topic;
    }

    /// <summary>
    /// Maps a stored topic straight to the working form with the same enum rules as the message
    /// path; FolderPath is not carried into TopicFolder.
    /// </summary>
    public static Ops.Topic FromDTO(Persistence.Interfaces.DTO.Topic dto)
    {
        // Null gives null here too, and the check comes before any field is read.
        if(dto == null) return null!;
        var topic = new Ops.Topic();
        topic.Id = dto.Id;
        topic.Name = dto.Name;
        topic.Version = dto.Version;
        topic.AddHeader = dto.AddHeader;
        // For the fields both paths copy, FromDTO gives the same Ops.Topic as
        // ContractToApiModel(DtoToContract(dto)), because the enum cases and rejected values match
        // step for step. It just skips building the intermediate contract object.
        switch(dto.TextEncoding)
        {
            case Persistence.Interfaces.DTO.Topic.TextEncodingType.Utf16: topic.TextEncoding = Ops.Topic.TextEncodingType.Utf16; break;
            case Persistence.Interfaces.DTO.Topic.TextEncodingType.Ascii: topic.TextEncoding = Ops.Topic.TextEncodingType.Ascii; break;
            case Persistence.Interfaces.DTO.Topic.TextEncodingType.Utf8: topic.TextEncoding = Ops.Topic.TextEncodingType.Utf8; break;
            default: throw new Exception("Invalid DTO topic text encoding value.");
        }
        // The six separator members map one to one, in the same order and with the same
        // CustomWithIndicator case as DtoToContract.
        switch(dto.ValueSeparatorOption)
        {
            case Persistence.Interfaces.DTO.Topic.ValueSeparatorOptionType.Comma: topic.ValueSeparatorOption = Ops.Topic.ValueSeparatorOptionType.Comma; break;
            case Persistence.Interfaces.DTO.Topic.ValueSeparatorOptionType.Semicolon: topic.ValueSeparatorOption = Ops.Topic.ValueSeparatorOptionType.Semicolon; break;
            case Persistence.Interfaces.DTO.Topic.ValueSeparatorOptionType.Tab: topic.ValueSeparatorOption = Ops.Topic.ValueSeparatorOptionType.Tab; break;
            case Persistence.Interfaces.DTO.Topic.ValueSeparatorOptionType.CommaWithIndicator: topic.ValueSeparatorOption = Ops.Topic.ValueSeparatorOptionType.CommaWithIndicator; break;
            case Persistence.Interfaces.DTO.Topic.ValueSeparatorOptionType.SemicolonWithIndicator: topic.ValueSeparatorOption = Ops.Topic.ValueSeparatorOptionType.SemicolonWithIndicator; break;
            case Persistence.Interfaces.DTO.Topic.ValueSeparatorOptionType.CustomWithIndicator: topic.ValueSeparatorOption = Ops.Topic.ValueSeparatorOptionType.CustomWithIndicator; break;
            default: throw new Exception("Invalid topic value separator option value.");
        }
        switch(dto.BeginNewFileOption)
        {
            case Persistence.Interfaces.DTO.Topic.BeginNewFileOptionType.Never: topic.BeginNewFileOption = Ops.Topic.BeginNewFileOptionType.Never; break;
            case Persistence.Interfaces.DTO.Topic.BeginNewFileOptionType.EveryHour: topic.BeginNewFileOption = Ops.Topic.BeginNewFileOptionType.EveryHour; break;
            case Persistence.Interfaces.DTO.Topic.BeginNewFileOptionType.EveryDay: topic.BeginNewFileOption = Ops.Topic.BeginNewFileOptionType.EveryDay; break;
            default: throw new Exception("Invalid topic begin-new-file option value.");
        }
        // All three uncertain-value options are accepted, just as in DtoToContract, so a stored
        // topic that loads by one path also loads by the other.
        switch(dto.WriteUncertainValueOption)
        {
            case Persistence.Interfaces.DTO.Topic.WriteValueOptionType.Ignore : topic.WriteUncertainValueOption = Ops.Topic.WriteValueOptionType.Ignore; break;
            case Persistence.Interfaces.DTO.Topic.WriteValueOptionType.WriteNull: topic.WriteUncertainValueOption = Ops.Topic.WriteValueOptionType.WriteNull; break;
            case Persistence.Interfaces.DTO.Topic.WriteValueOptionType.WriteValue: topic.WriteUncertainValueOption = Ops.Topic.WriteValueOptionType.WriteValue; break;
            default: throw new Exception("Invalid DTO topic uncertain value write option value.");
        }
        switch(dto.WriteBadValueOption)
        {
            case Persistence.Interfaces.DTO.Topic.WriteValueOptionType.Ignore : topic.WriteBadValueOption = Ops.Topic.WriteValueOptionType.Ignore; break;
            case Persistence.Interfaces.DTO.Topic.WriteValueOptionType.WriteNull: topic.WriteBadValueOption = Ops.Topic.WriteValueOptionType.WriteNull; break;
            // A stored WriteValue bad-value option throws here too, so a topic saved with it
            // cannot be loaded.
            default: throw new Exception("Invalid DTO topic bad value write option value.");
        }
        // As in ContractToApiModel, the plain fields are copied only after every enum has been
        // mapped, and TopicFolder is not set.
        topic.WriteSampleDateTimeUtc = dto.WriteSampleDateTimeUtc;
        topic.WriteSampleDateTimeLocal = dto.WriteSampleDateTimeLocal;
        topic.WriteValueTimestamp = dto.WriteValueTimestamp;
        topic.WriteValueStatus = dto.WriteValueStatus;
        topic.OverwriteFileContent = dto.OverwriteFileContent;
        topic.LegacyStorageFormat = dto.LegacyStorageFormat;
        // The returned Ops.Topic is a new object built from the dto's fields, and the dto itself
        // is left unchanged.
        return topic;
    }
}
