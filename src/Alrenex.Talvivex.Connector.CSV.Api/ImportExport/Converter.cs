/*
 * Converts topics between the stored DTO form and the flat import/export form, and between that
 * form and JSON text. On import without a filter, each JSON topic whose name collides is renamed
 * and then turned into a new DTO. On import with a filter, settings from the JSON are copied onto
 * the stored DTOs whose ids are in the filter, and those DTOs are returned. On export, DTOs become
 * export topics with their enum settings written as text, then are serialized as indented JSON
 * without null fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Alrenex.Talvivex.Common.Interfaces;
using Alrenex.Talvivex.Connector.CSV.Api.Common;
using DTO = Alrenex.Talvivex.Connector.CSV.Persistence.Interfaces.DTO;

namespace Alrenex.Talvivex.Connector.CSV.Api.ImportExport
{
    internal class Converter
    {
        /// <summary>
        /// Returns only the DTOs that should be written. With a filter, these are the updated
        /// stored topics; without one, they are new DTOs for every JSON topic.
        /// </summary>
        internal static List<DTO.Topic> JsonToDtoTopics(string json, IEnumerable<DTO.Topic> allTopics, HashSet<int> itemFilterIds, ILogger logger)
        {
            var topics = JsonConvert.DeserializeObject<Topic[]>(json);
            var dtoTopics = new List<DTO.Topic>();

            if (itemFilterIds is not null && itemFilterIds.Count > 0)
            {
                // If the JSON holds two topics with the same name, the first one wins and the
                // later one is ignored.
                var jsonTopicsByName = new Dictionary<string, Topic>();
                foreach (var topic in topics)
                {
                    if (!jsonTopicsByName.ContainsKey(topic.Name))
                    {
                        jsonTopicsByName.Add(topic.Name, topic);
                    }
                }

                var changedDtoTopics = new Dictionary<int, DTO.Topic>();
                // When exactly one id is filtered and the JSON holds one distinct name, that JSON
                // topic is applied to the matching stored topic whatever its name, and the stored
                // name is kept. Otherwise, stored topics are paired with JSON topics by exact
                // name.
                var forceNameMatch = itemFilterIds.Count == 1 && jsonTopicsByName.Count == 1;
                var nameMatched = false;
                foreach (var dtoTopic in allTopics)
                {
                    // In the forced case, the loop stops after the first filtered stored topic has
                    // been handled.
                    if (nameMatched)
                    {
                        break;
                    }

                    if (itemFilterIds.Contains(dtoTopic.Id))
                    {
                        Topic? jsonTopic;
                        if (forceNameMatch)
                        {
                            jsonTopic = jsonTopicsByName.Values.FirstOrDefault();
                            nameMatched = true;
                        }
                        else
                        {
                            // TryGetValue leaves jsonTopic null when no JSON topic carries this
                            // stored topic's name, which leads to the warning below.
                            jsonTopicsByName.TryGetValue(dtoTopic.Name, out jsonTopic);
                        }

                        if (jsonTopic is not null)
                        {
                            // In the by-name path the name is written back unchanged; in the
                            // forced path, passing false keeps the stored name.
                            AssignTopic(dtoTopic, jsonTopic, !forceNameMatch);
                            dtoTopics.Add(dtoTopic);
                            changedDtoTopics.Add(dtoTopic.Id, dtoTopic);
                        }
                        else
                        {
                            logger.LogWarning("Import for topic {0} failed because the JSON document does not contain a topic with matching name.", dtoTopic.Name);
                        }
                    }
                }
            }
            else
            {
                var allTopicNames = NameFinder.GetAllTopicNames(allTopics);
                foreach (var t in topics)
                {
                    if (allTopicNames.Contains(t.Name))
                    {
                        t.Name = NameFinder.FindCopyName(allTopicNames, t.Name);
                    }
                    // Each settled name joins the set, so JSON topics that share a name with each
                    // other also come apart. Importing two "A" topics when "A" is stored gives "A
                    // Copy" and then "A Copy (1)".
                    allTopicNames.Add(t.Name);
                }

                foreach (var jsonTopic in topics)
                {
                    // The JSON Id is not copied, so the new DTO keeps its default Id.
                    var dtoTopic = ImportExportTopicToDto(jsonTopic);
                    dtoTopics.Add(dtoTopic);
                }
            }

            return dtoTopics;
        }

        internal static string DtoTopicsToJson(IEnumerable<DTO.Topic> topics)
        {
            var jsonTopics = DtoToImportExportTopics(topics);
            // Ignoring nulls drops unset strings such as FolderPath, and it drops Id, which stays
            // null here. With no topics, the converter returns null and the output is the JSON
            // text null.
            return JsonConvert.SerializeObject(jsonTopics, Newtonsoft.Json.Formatting.Indented,
                                           new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
        }

        public static DTO.Topic ImportExportTopicToDto(Topic importTopic)
        {
            var dtoTopic = new DTO.Topic();
            AssignTopic(dtoTopic, importTopic, true);
            return dtoTopic;
        }

        /// <summary>
        /// Returns null rather than an empty array for a null or empty sequence. Ids are exported
        /// only when includeAll is true.
        /// </summary>
        public static Topic[]? DtoToImportExportTopics(IEnumerable<DTO.Topic> topics, bool includeAll = false)
        {
            if (topics is null || topics.Count() == 0)
                return null;

            var exportTopics = new List<Topic>();
            foreach (var dtoTopic in topics)
            {
                Topic exportTopic = new Topic()
                {
                    Name = dtoTopic.Name
                };
                if (includeAll)
                {
                    exportTopic.Id = dtoTopic.Id;
                }

                AssignTopic(exportTopic, dtoTopic);
                exportTopics.Add(exportTopic);
            }

            return exportTopics.ToArray();
        }

        /// <summary>
        /// Enum.Parse with ignoreCase true matches enum names in any letter case and also accepts
        /// numeric text. An unknown or null string throws; during import, TopicService catches this
        /// and returns null before saving. CustomValueSeparator, DeleteFilesOlderThanHours and Id
        /// are not copied.
        /// </summary>
        internal static void AssignTopic(DTO.Topic dtoTopic, Topic importTopic, bool assignName = true)
        {
            if (assignName)
            {
                dtoTopic.Name = importTopic.Name;
            }

            dtoTopic.FolderPath = importTopic.FolderPath;
            dtoTopic.AddHeader = importTopic.AddHeader;
            dtoTopic.TextEncoding = (DTO.Topic.TextEncodingType)Enum.Parse(typeof(DTO.Topic.TextEncodingType), importTopic.TextEncoding, true);
            dtoTopic.BeginNewFileOption = (DTO.Topic.BeginNewFileOptionType)Enum.Parse(typeof(DTO.Topic.BeginNewFileOptionType), importTopic.BeginNewFileOption, true);
            dtoTopic.ValueSeparatorOption = (DTO.Topic.ValueSeparatorOptionType)Enum.Parse(typeof(DTO.Topic.ValueSeparatorOptionType), importTopic.ValueSeparatorOption, true);
            dtoTopic.WriteSampleDateTimeUtc = importTopic.WriteSampleDateTimeUtc;
            dtoTopic.WriteSampleDateTimeLocal = importTopic.WriteSampleDateTimeLocal;
            dtoTopic.WriteValueTimestamp = importTopic.WriteValueTimestamp;
            dtoTopic.WriteValueStatus = importTopic.WriteValueStatus;
            dtoTopic.OverwriteFileContent = importTopic.OverwriteFileContent;
            dtoTopic.LegacyStorageFormat = importTopic.LegacyStorageFormat;
            dtoTopic.WriteUncertainValueOption = (DTO.Topic.WriteValueOptionType)Enum.Parse(typeof(DTO.Topic.WriteValueOptionType), importTopic.WriteUncertainValueOption, true);
            dtoTopic.WriteBadValueOption = (DTO.Topic.WriteValueOptionType)Enum.Parse(typeof(DTO.Topic.WriteValueOptionType), importTopic.WriteBadValueOption, true);
        }

        /// <summary>
        /// Enum settings are written out by their ToString text, which Enum.Parse reads back on
        /// import. CustomValueSeparator and DeleteFilesOlderThanHours stay at their defaults.
        /// </summary>
        internal static void AssignTopic(Topic exportTopic, DTO.Topic dtoTopic)
        {
            exportTopic.Name = dtoTopic.Name;
            exportTopic.FolderPath = dtoTopic.FolderPath;
            exportTopic.AddHeader = dtoTopic.AddHeader;
            exportTopic.TextEncoding = dtoTopic.TextEncoding.ToString() ?? "";
            exportTopic.BeginNewFileOption = dtoTopic.BeginNewFileOption.ToString() ?? "";
            exportTopic.ValueSeparatorOption = dtoTopic.ValueSeparatorOption.ToString() ?? "";
            exportTopic.WriteSampleDateTimeUtc = dtoTopic.WriteSampleDateTimeUtc;
            exportTopic.WriteSampleDateTimeLocal = dtoTopic.WriteSampleDateTimeLocal;
            exportTopic.WriteValueTimestamp = dtoTopic.WriteValueTimestamp;
            exportTopic.WriteValueStatus = dtoTopic.WriteValueStatus;
            exportTopic.OverwriteFileContent = dtoTopic.OverwriteFileContent;
            exportTopic.LegacyStorageFormat = dtoTopic.LegacyStorageFormat;
            exportTopic.WriteUncertainValueOption = dtoTopic.WriteUncertainValueOption.ToString() ?? "";
            exportTopic.WriteBadValueOption = dtoTopic.WriteBadValueOption.ToString() ?? "";
        }
    }
}
