/*
 * Maps topics between the persistence DTO and the import/export Topic used in project files. Going
 * out, each enum field becomes its member name through ToString, and the ID is copied only on
 * request. Coming back, those names are parsed into the DTO enums, while the plain fields are
 * copied straight across. The collection overload runs the single-topic mapping once per item and
 * keeps the input order. ProjectService calls the export path with includeAll set to true, and it
 * calls the import path for each topic in an uploaded project.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DTO = Alrenex.Talvivex.Connector.CSV.Persistence.Interfaces.DTO;

namespace Alrenex.Talvivex.Connector.CSV.Api.ImportExport
{
    /// <summary>
    /// Second mapping that also carries CustomValueSeparator and DeleteFilesOlderThanHours.
    /// </summary>
    internal class TopicConverter
    {
        internal static Topic DtoToImportExport(DTO.Topic dto, bool includeAll)
        {
            Topic impExpTopic = new Topic()
            {
                Name = dto.Name,
                FolderPath = dto.FolderPath,
                TextEncoding = dto.TextEncoding.ToString() ?? "",
                AddHeader = dto.AddHeader,
                WriteSampleDateTimeUtc = dto.WriteSampleDateTimeUtc,
                WriteSampleDateTimeLocal = dto.WriteSampleDateTimeLocal,
                WriteValueTimestamp = dto.WriteValueTimestamp,
                WriteValueStatus = dto.WriteValueStatus,
                WriteUncertainValueOption = dto.WriteUncertainValueOption.ToString() ?? "",
                WriteBadValueOption = dto.WriteBadValueOption.ToString() ?? "",
                BeginNewFileOption = dto.BeginNewFileOption.ToString() ?? "",
                ValueSeparatorOption = dto.ValueSeparatorOption.ToString() ?? "",
                CustomValueSeparator = dto.CustomValueSeparator,
                DeleteFilesOlderThanHours = dto.DeleteFilesOlderThanHours,
                OverwriteFileContent = dto.OverwriteFileContent,
                LegacyStorageFormat = dto.LegacyStorageFormat
            };
            // Without includeAll the Id is never assigned here, so the exported topic carries no
            // stored ID.
            if (includeAll)
            {
                impExpTopic.Id = dto.Id;
            }

            return impExpTopic;
        }

        internal static Topic[]? DtoToImportExport(IEnumerable<DTO.Topic> dtos, bool includeAll)
        {
            // A null sequence and an empty one both return null, not an empty array. Count()
            // enumerates the sequence once here, and the loop below enumerates it a second time.
            if (dtos is null || dtos.Count() == 0)
                return null;

            var impExpTopics = new List<Topic>();
            foreach (var dto in dtos)
            {
                // Each topic is mapped with the same includeAll flag, so either every item carries
                // its ID or none does.
                impExpTopics.Add(DtoToImportExport(dto, includeAll));
            }

            return impExpTopics.ToArray();
        }

        /// <summary>
        /// Unlike Converter.AssignTopic, enum names here must match case exactly or Enum.Parse
        /// throws.
        /// </summary>
        internal static DTO.Topic ImportExportToDto(Topic topic)
        {
            // Id is not mapped, so a new topic gets its ID from the store on save. Enum.Parse also
            // accepts a numeric string such as "2", even when no named member has that value.
            var dto = new DTO.Topic()
            {
                Name = topic.Name,
                FolderPath = topic.FolderPath,
                TextEncoding = (DTO.Topic.TextEncodingType)Enum.Parse(typeof(DTO.Topic.TextEncodingType), topic.TextEncoding),
                AddHeader = topic.AddHeader,
                WriteSampleDateTimeUtc = topic.WriteSampleDateTimeUtc,
                WriteSampleDateTimeLocal = topic.WriteSampleDateTimeLocal,
                WriteValueTimestamp = topic.WriteValueTimestamp,
                WriteValueStatus = topic.WriteValueStatus,
                WriteUncertainValueOption = (DTO.Topic.WriteValueOptionType)Enum.Parse(typeof(DTO.Topic.WriteValueOptionType), topic.WriteUncertainValueOption),
                WriteBadValueOption = (DTO.Topic.WriteValueOptionType)Enum.Parse(typeof(DTO.Topic.WriteValueOptionType), topic.WriteBadValueOption),
                BeginNewFileOption = (DTO.Topic.BeginNewFileOptionType)Enum.Parse(typeof(DTO.Topic.BeginNewFileOptionType), topic.BeginNewFileOption),
                ValueSeparatorOption = (DTO.Topic.ValueSeparatorOptionType)Enum.Parse(typeof(DTO.Topic.ValueSeparatorOptionType), topic.ValueSeparatorOption),
                CustomValueSeparator = topic.CustomValueSeparator,
                DeleteFilesOlderThanHours = topic.DeleteFilesOlderThanHours,
                OverwriteFileContent = topic.OverwriteFileContent,
                LegacyStorageFormat = topic.LegacyStorageFormat
            };

            return dto;
        }
    }
}
