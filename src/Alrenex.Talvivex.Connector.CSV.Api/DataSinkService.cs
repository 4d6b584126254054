/*
 * Builds a prepared CSV data sink from a client's list of requested topics. Within one unit of
 * work it loads the stored topics and turns each non-generic request straight into a writer topic.
 * For each generic request it builds a new topic from the stored template, giving the topic and
 * each of its tags a new ID above the highest requested non-generic ID. Every topic and tag is
 * resolved and checked before a DataSink is created and prepared. The result carries a mapping
 * from each requested generic tag ID to its new ID, and KeepAlive passes the module's active state
 * on.
 */
using Newtonsoft.Json;
using Alrenex.Talvivex.Common.IPC.Contracts;
using Alrenex.Talvivex.Common.IPC.Server;
using Alrenex.Talvivex.Connector.CSV.Api.Common;
using Alrenex.Talvivex.Connector.CSV.Api.Interfaces;
using Alrenex.Talvivex.Connector.CSV.IPC.Contracts;
using Alrenex.Talvivex.Connector.CSV.Ops;
using Alrenex.Talvivex.Connector.CSV.Persistence.Interfaces;
using Alrenex.Talvivex.Common.Interfaces;
using Alrenex.Talvivex.Common.Telemetry;
using Topic = Alrenex.Talvivex.Connector.CSV.Ops.Topic;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Alrenex.Talvivex.Connector.CSV.Api
{
    /// <summary>
    /// Pairs the base service's data sink handling with this connector's topic resolution, which
    /// the base class calls through PrepareDataSink.
    /// </summary>
    public class DataSinkService : DataSinkServiceBase, IDataSinkService
    {
        private IUnitOfWorkFactory _unitOfWorkFactory;
        private ITopicService _topicService;
        /// <summary>
        /// Given to each DataSink this service creates, together with the client name.
        /// </summary>
        private string _moduleName;
        /// <summary>
        /// Its CsvDataFolder is the root under which every topic gets its own folder.
        /// </summary>
        private CsvConfiguration _csvConfiguration;
        private IWindowsUncShare _uncShare;
        private IConnectorTelemetry _telemetry;

        public DataSinkService(IUnitOfWorkFactory unitOfWorkFactory, ITopicService topicService, string moduleName, CsvConfiguration csvConfiguration, ILogger logger, IConnectorTelemetry telemetry, IWindowsUncShare uncShare) : base(logger)
        {
            _unitOfWorkFactory = unitOfWorkFactory;
            _topicService = topicService;
            _moduleName = moduleName;
            _csvConfiguration = csvConfiguration;
            _uncShare = uncShare;
            _telemetry = telemetry;
        }

        /// <summary>
        /// Loads the stored topic for each requested topic, keyed by the requested topic: the
        /// template of a generic topic, the topic itself of a non-generic one. A topic that is
        /// not stored throws TalvivexException. The first failure ends the whole call, and an empty
        /// input list returns an empty dictionary.
        /// </summary>
        public async Task<Dictionary<DataTopic, Persistence.Interfaces.DTO.Topic>> FetchTopics(IUnitOfWork unitOfWork, List<DataTopic> dataSinkTopics)
        {
            // Keyed by the requested DataTopic, so a request equal to one already added makes Add
            // throw ArgumentException.
            Dictionary<DataTopic, Persistence.Interfaces.DTO.Topic> dtoTopics = new Dictionary<DataTopic, Persistence.Interfaces.DTO.Topic>();

            foreach (DataTopic dataTopic in dataSinkTopics)
            {
                Persistence.Interfaces.DTO.Topic dtoTopic = null;
                if (dataTopic.Generics == DataTopic.GenericsType.Generic)
                {
                    // For a generic topic the ID looked up is the template's, not the request's
                    // own Id.
                    dtoTopic = await unitOfWork.TopicRepository.GetByIdAsync(dataTopic.GeneratorTopicId);
                    if (dtoTopic == null)
                    {
                        throw new TalvivexException("Invalid generic topic " + dataTopic.Name);
                    }
                }
                else
                {
                    dtoTopic = await unitOfWork.TopicRepository.GetByIdAsync(dataTopic.Id);
                }

                if (dtoTopic == null)
                {
                    throw new TalvivexException("Invalid topic " + dataTopic.Name);
                }

                // Only reached once a stored topic was found, so no value in the dictionary is
                // null.
                dtoTopics.Add(dataTopic, dtoTopic);
            }

            return dtoTopics;
        }

        /// <summary>
        /// Runs in three passes over the requested topics: it builds writer topics for non-generic
        /// requests, collects their tags and highest IDs, then resolves every topic and tag. Any
        /// invalid request throws before a DataSink is created.
        /// </summary>
        protected override async Task<PreparedDataSink> PrepareDataSink(uint clientId, string clientName, List<DataTerminalCredentials> credentials, List<DataTopic> dataSinkTopics)
        {
            // The unit of work stays open for the whole method, including the generic template
            // lookups and the DataSink preparation, and is disposed on return or on a throw.
            using (IUnitOfWork unitOfWork = _unitOfWorkFactory.Create())
            {
                // Fails the whole preparation at the first request whose stored topic is missing.
                Dictionary<DataTopic, Persistence.Interfaces.DTO.Topic> dtoTopics = await FetchTopics(unitOfWork, dataSinkTopics);

                // Keyed by the converted topic's Id, which the third pass looks up with the
                // request's Id; a non-generic request is only found if the two match.
                Dictionary<int, Topic> opsTopicsById = new Dictionary<int, Topic>();
                foreach (var item in dtoTopics)
                {
                    DataTopic dataSinkTopic = item.Key;
                    Persistence.Interfaces.DTO.Topic dtoTopic = item.Value;

                    // Generic requests are skipped here; their writer topics are built later from
                    // the template.
                    if (dataSinkTopic.Generics == DataTopic.GenericsType.None)
                    {
                        var opsTopic = Common.TopicConverter.FromDTO(dtoTopic);
                        // Starts with no tags, so the topic ends up with only the tags this
                        // request adds in the third pass.
                        opsTopic.Tags = new List<Tag>();
                        // Its files go to a folder named after the stored topic, as a template's do.
                        opsTopic.TopicFolder = System.IO.Path.Combine(_csvConfiguration.CsvDataFolder, string.Join("_", dtoTopic.Name.Split(System.IO.Path.GetInvalidFileNameChars())));
                        opsTopic.CustomValueSeparator = dtoTopic.CustomValueSeparator;
                        // Init runs only after the folder and separator are set.
                        opsTopic.Init(_logger, _uncShare);
                        opsTopicsById[opsTopic.Id] = opsTopic;
                    }
                }

                // These maxima cover only non-generic requests, so the IDs generated later for
                // generic topics and tags start above every requested specific ID and cannot
                // collide with them.
                int maxTagId = 0, maxTopicId = 0;
                // processing for specific tags, generating topics not included
                Dictionary<int, DataSink.DataSinkTagRef> specificDataPointById = new Dictionary<int, DataSink.DataSinkTagRef>();
                foreach (var dataSinkTopic in dataSinkTopics)
                {
                    if (dataSinkTopic.Generics == DataTopic.GenericsType.None)
                    {
                        if (dataSinkTopic.Id > maxTopicId)
                        {
                            maxTopicId = dataSinkTopic.Id;
                        }

                        // A non-generic topic with a null or empty tag list is rejected here,
                        // before any generic topic is looked at.
                        if ((dataSinkTopic.DataPoints == null) || (dataSinkTopic.DataPoints.Count == 0))
                        {
                            throw new TalvivexException(string.Format("Topic {0} has no tags", dataSinkTopic.Name));
                        }
                        foreach (var dataPoint in dataSinkTopic.DataPoints)
                        {
                            // Add throws ArgumentException if two non-generic requests list the
                            // same tag ID.
                            specificDataPointById.Add(dataPoint.Id, new DataSink.DataSinkTagRef(dataSinkTopic, dataPoint));
                            if (dataPoint.Id > maxTagId)
                            {
                                maxTagId = dataPoint.Id;
                            }
                        }
                    }
                }

                // resolve generic tags and generating topics
                List<GenericDataPointMapping> genericDataPointsMapping = new List<GenericDataPointMapping>();
                // Keyed by final tag ID, kept for specific tags and generated for generic ones; a
                // repeated ID makes Add throw further down.
                Dictionary<int, SinkTag> resolvedTagsRefById = new Dictionary<int, SinkTag>();
                List<Topic> sinkTopics = new List<Topic>();
                // Topics are handled in request order, so generated IDs follow that order too.
                foreach (var dataSinkTopic in dataSinkTopics)
                {
                    // Exactly one flag is set per topic by the branch below, and it decides how
                    // each of the topic's tags gets its ID.
                    bool dataSinkPointGeneric = false, dataSinkPointSpecific = false;

                    Topic opsSinkTopic;
                    if (dataSinkTopic.Generics == DataTopic.GenericsType.Generic)
                    {
                        // check for generating topic
                        var generatingTopic = await unitOfWork.TopicRepository.GetByIdAsync(dataSinkTopic.GeneratorTopicId);
                        // The template is fetched again here rather than taken from the dictionary
                        // FetchTopics built.
                        if (generatingTopic == null)
                        {
                            throw new TalvivexException(string.Format("Invalid derived topic {0}. Generating topic not {1} found",
                                dataSinkTopic.Name, dataSinkTopic.GeneratorTopicId));
                        }
                        dataSinkPointGeneric = true;

                        // generate topic
                        Topic.TextEncodingType textEncoding;
                        Topic.BeginNewFileOptionType beginNewFileOption;
                        Topic.ValueSeparatorOptionType valueSeparatorOption;
                        // These switches copy each stored option into the writer's matching enum
                        // one value to one value; an unknown stored value throws a plain Exception
                        // rather than TalvivexException.
                        switch (generatingTopic.TextEncoding)
                        {
                            case Persistence.Interfaces.DTO.Topic.TextEncodingType.Ascii:
                                textEncoding = Topic.TextEncodingType.Ascii;
                                break;
                            case Persistence.Interfaces.DTO.Topic.TextEncodingType.Utf16:
                                textEncoding = Topic.TextEncodingType.Utf16;
                                break;
                            case Persistence.Interfaces.DTO.Topic.TextEncodingType.Utf8:
                                textEncoding = Topic.TextEncodingType.Utf8;
                                break;
                            default:
                                throw new Exception("Invalid DTO topic text encoding value.");
                        }
                        switch (generatingTopic.BeginNewFileOption)
                        {
                            case Persistence.Interfaces.DTO.Topic.BeginNewFileOptionType.EveryHour:
                                beginNewFileOption = Topic.BeginNewFileOptionType.EveryHour;
                                break;
                            case Persistence.Interfaces.DTO.Topic.BeginNewFileOptionType.EveryDay:
                                beginNewFileOption = Topic.BeginNewFileOptionType.EveryDay;
                                break;
                            case Persistence.Interfaces.DTO.Topic.BeginNewFileOptionType.Never:
                                beginNewFileOption = Topic.BeginNewFileOptionType.Never;
                                break;
                            default:
                                throw new Exception("Invalid topic begin new file option value.");
                        }
                        switch (generatingTopic.ValueSeparatorOption)
                        {
                            case Persistence.Interfaces.DTO.Topic.ValueSeparatorOptionType.Comma:
                                valueSeparatorOption = Topic.ValueSeparatorOptionType.Comma;
                                break;
                            case Persistence.Interfaces.DTO.Topic.ValueSeparatorOptionType.Semicolon:
                                valueSeparatorOption = Topic.ValueSeparatorOptionType.Semicolon;
                                break;
                            case Persistence.Interfaces.DTO.Topic.ValueSeparatorOptionType.Tab:
                                valueSeparatorOption = Topic.ValueSeparatorOptionType.Tab;
                                break;
                            case Persistence.Interfaces.DTO.Topic.ValueSeparatorOptionType.CommaWithIndicator:
                                valueSeparatorOption = Topic.ValueSeparatorOptionType.CommaWithIndicator;
                                break;
                            case Persistence.Interfaces.DTO.Topic.ValueSeparatorOptionType.SemicolonWithIndicator:
                                valueSeparatorOption = Topic.ValueSeparatorOptionType.SemicolonWithIndicator;
                                break;
                            case Persistence.Interfaces.DTO.Topic.ValueSeparatorOptionType.CustomWithIndicator:
                                valueSeparatorOption = Topic.ValueSeparatorOptionType.CustomWithIndicator;
                                break;
                            default:
                                throw new Exception("Invalid topic begin new file option value.");
                        }
                        Topic.WriteValueOptionType writeValueOption;
                        switch (generatingTopic.WriteUncertainValueOption)
                        {
                            case Persistence.Interfaces.DTO.Topic.WriteValueOptionType.WriteNull:
                                writeValueOption = Topic.WriteValueOptionType.WriteNull;
                                break;
                            case Persistence.Interfaces.DTO.Topic.WriteValueOptionType.WriteValue:
                                writeValueOption = Topic.WriteValueOptionType.WriteValue;
                                break;
                            case Persistence.Interfaces.DTO.Topic.WriteValueOptionType.Ignore:
                                writeValueOption = Topic.WriteValueOptionType.Ignore;
                                break;
                            default:
                                throw new Exception("Invalid topic uncertain value write option value.");
                        }
                        Topic.WriteValueOptionType writeBadValueOption;
                        // Only WriteNull and Ignore are accepted for bad values. WriteValue is
                        // rejected here even though it is allowed for uncertain values.
                        switch (generatingTopic.WriteBadValueOption)
                        {
                            case Persistence.Interfaces.DTO.Topic.WriteValueOptionType.WriteNull:
                                writeBadValueOption = Topic.WriteValueOptionType.WriteNull;
                                break;
                            case Persistence.Interfaces.DTO.Topic.WriteValueOptionType.Ignore:
                                writeBadValueOption = Topic.WriteValueOptionType.Ignore;
                                break;
                            case Persistence.Interfaces.DTO.Topic.WriteValueOptionType.WriteValue:
                                throw new Exception("Invalid DTO topic bad value write option value.");
                            default:
                                throw new Exception("Invalid DTO topic bad value write option value.");
                        }
                        string topicFolder = System.IO.Path.Combine(_csvConfiguration.CsvDataFolder, string.Join("_", generatingTopic.Name.Split(System.IO.Path.GetInvalidFileNameChars())));
                        // The writer topic takes its name and tags from the request but its file
                        // and value options from the template.
                        var sinkTopic = Common.TopicConverter.FromDataTopic(
                            dataSinkTopic, topicFolder, generatingTopic.AddHeader, textEncoding, beginNewFileOption,
                            valueSeparatorOption, generatingTopic.WriteSampleDateTimeUtc,
                            generatingTopic.WriteSampleDateTimeLocal, generatingTopic.WriteValueTimestamp,
                            generatingTopic.WriteValueStatus, writeValueOption, writeBadValueOption,
                            generatingTopic.OverwriteFileContent, generatingTopic.LegacyStorageFormat);
                        sinkTopic.CustomValueSeparator = generatingTopic.CustomValueSeparator;
                        // Topic IDs come after the highest non-generic ID; with requested topics 3
                        // and 7, the first generic topic gets 8 and the next 9.
                        sinkTopic.Id = ++maxTopicId;
                        // Init is called only once the folder, separator and Id are set, matching
                        // the non-generic path.
                        sinkTopic.Init(_logger, _uncShare);
                        opsSinkTopic = sinkTopic;
                    }
                    else
                    {
                        // non-generic
                        Topic opsDatasinkTopic;
                        // The writer topic built in the first pass is reused, so the tags added
                        // below go onto that same object.
                        if (!opsTopicsById.TryGetValue(dataSinkTopic.Id, out opsDatasinkTopic))
                        {
                            throw new TalvivexException(string.Format("Invalid topic ID {0}", dataSinkTopic.Id));
                        }
                        opsSinkTopic = opsDatasinkTopic;
                        dataSinkPointSpecific = true;
                    }

                    // For non-generic topics this was checked in the second pass; here it also
                    // covers generic ones.
                    if (dataSinkTopic.DataPoints == null || dataSinkTopic.DataPoints.Count == 0)
                    {
                        throw new TalvivexException("The data sink topic does not contain any tags: " + dataSinkTopic.Name);
                    }

                    // The topic is added before its tags are, and the tags are then appended to
                    // this same object, so the list holds the fully tagged topics when the sink is
                    // prepared.
                    sinkTopics.Add(opsSinkTopic);
                    foreach (var dataPoint in dataSinkTopic.DataPoints)
                    {
                        Tag opsSinkTag = new Tag();

                        if (dataSinkPointSpecific)
                        {
                            if (dataSinkPointGeneric)
                            {
                                throw new TalvivexException(string.Format("You cannot use specific tags within generic topic '{0}'", dataSinkTopic.Name));
                            }
                            DataSink.DataSinkTagRef resolvedSpecificTagsRefOutput;
                            if (!specificDataPointById.TryGetValue(dataPoint.Id, out resolvedSpecificTagsRefOutput))
                            {
                                throw new TalvivexException(string.Format("Specified tag ID {0} not found", dataPoint.Id));
                            }
                            // A specific tag keeps the ID it was requested with.
                            opsSinkTag.Id = dataPoint.Id;
                        }
                        else
                        {
                            if (!dataSinkPointGeneric)
                            {
                                throw new TalvivexException(string.Format("You must map tags to specific tags within non-generic topic '{0}", dataSinkTopic.Name));
                            }
                            // Generated tag IDs follow the highest specific tag ID; with 12 as
                            // that maximum, the first generic tag gets 13 and the next 14, across
                            // all generic topics in request order.
                            opsSinkTag.Id = ++maxTagId;
                            // needed mapping for new generated tags
                            // to identify it back in data sink engine
                            genericDataPointsMapping.Add(new GenericDataPointMapping(dataPoint.Id, opsSinkTag.Id));
                        }

                        // The name always comes from the request, for both specific and generated
                        // tags.
                        opsSinkTag.Name = dataPoint.Name;
                        // For a generic topic this is the generated topic ID from above, not the
                        // template's ID.
                        opsSinkTag.TopicId = opsSinkTopic.Id;
                        SinkTag resolvedTagRef = new SinkTag(opsSinkTopic, opsSinkTag);

                        // Throws ArgumentException if the same tag ID is listed twice, within one
                        // topic or across non-generic topics.
                        resolvedTagsRefById.Add(opsSinkTag.Id, resolvedTagRef);
                        opsSinkTopic.Tags.Add(opsSinkTag);
                    }
                }

                // prepare data sink ready for writing
                // prepare sink tags
                DataSink dataSink = new DataSink(clientName, _moduleName, _logger, _telemetry);
                // The data sink is prepared only after every topic and tag has been resolved, so
                // any TalvivexException above leaves nothing half-prepared.
                await dataSink.PrepareDataSink(sinkTopics, resolvedTagsRefById, credentials);

                // The mapping is returned to the caller so it can match each requested generic tag
                // ID to the ID the data sink uses.
                return new PreparedDataSink()
                {
                    DataSink = dataSink,
                    PreparationResult = new BeginReceiveResult(true, genericDataPointsMapping)
                };
            }
        }

        public void KeepAlive(ModuleActiveStateType activeState)
        {
            // Only passes the state on; nothing else in this service reads it.
            DataSink.ActiveState = activeState;
        }
    }
}
