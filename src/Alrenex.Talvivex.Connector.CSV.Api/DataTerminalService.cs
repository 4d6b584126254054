/*
 * Answers a host's data-terminal queries for the CSV connector: it validates requested topics
 * against the configuration store, lists and counts topics obtained from the topic service, and
 * passes keep-alive states and telemetry settings on to other services. Topic listing and lookup
 * go through _topicService and are converted with TopicConverter, while validation opens its own
 * unit of work from _unitOfWorkFactory and reads topics by id from the repository.
 * GetDataPointsAsync serves no data points and returns an empty collection. The only mutable state
 * is the cached module version; the other fields are set once in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Alrenex.Talvivex.Connector.CSV.Api.Common;
using Alrenex.Talvivex.Connector.CSV.Api.Interfaces;
using Alrenex.Talvivex.Connector.CSV.IPC.Contracts;
using Alrenex.Talvivex.Connector.CSV.Persistence.Interfaces;
using Alrenex.Talvivex.Common.IPC.Contracts;
using Alrenex.Talvivex.Common.Interfaces;

namespace Alrenex.Talvivex.Connector.CSV.Api
{
    public class DataTerminalService: IDataTerminal
    {
        protected ITopicService _topicService;

        protected ILogger _logger;

        protected IUnitOfWorkFactory _unitOfWorkFactory;

        private IDataSinkService _dataSinkService;

        private Alrenex.Talvivex.Common.Telemetry.IConnectorTelemetry _telemetry;

        /// <summary>
        /// Null until GetModuleVersion first runs; that call fills it from the executing assembly's
        /// file version, and later calls return it unchanged.
        /// </summary>
        private string _moduleVersion;

        /// <summary>
        /// Stores the injected services; each public method uses one of them, and no method
        /// replaces them afterwards.
        /// </summary>
        public DataTerminalService( IUnitOfWorkFactory unitOfWorkFactory,
                                    IDataSinkService dataSinkService,
                                    ITopicService topicService,
                                    ILogger logger,
                                    Alrenex.Talvivex.Common.Telemetry.IConnectorTelemetry telemetry)
        {
            _unitOfWorkFactory = unitOfWorkFactory;
            _dataSinkService = dataSinkService;
            _topicService = topicService;
            _telemetry = telemetry;
            _logger = logger;
        }

        /// <summary>
        /// Counts the failing topics of a request in ErrorCount and logs one error per failure;
        /// each check ends with continue, so a topic is counted at most once. A topic passes only
        /// if its id is found, its requested version is Guid.Empty or equals the stored version,
        /// and requestedAccess is neither WriteOnly nor ReadOnly. For example, three topics with
        /// one unknown id and WriteOnly access give ErrorCount 3.
        /// </summary>
        public async Task<DataTerminalValidationResult> ValidateTopicsAsync(List<SubscriptionTopic>? topics,
                                                                            DataTopic.AccessType requestedAccess,
                                                                            List<DataTerminalCredentials>? credentials)
        {
            DataTerminalValidationResult result = new DataTerminalValidationResult();
            result.ErrorCount = 0;

            // A null list is not counted as an error: the result comes back with ErrorCount 0, and
            // only a warning is logged.
            if (topics is null)
            {
                _logger.LogWarning("No topics defined in topic validation request.");
                return result;
            }

            // One unit of work serves the whole loop and is disposed after the last topic, so
            // every lookup goes through the same repository instance.
            using (IUnitOfWork unitOfWork = _unitOfWorkFactory.Create())
            {
                foreach (var topicRequest in topics)
                {
                    Persistence.Interfaces.DTO.Topic? topic = await unitOfWork.TopicRepository.GetByIdAsync(topicRequest.TopicId);
                    if ( topic is null)
                    {
                        _logger.LogError("Topic validation failed for invalid topic ID [\"{0}\"].", topicRequest.TopicId);
                        result.ErrorCount++;
                        continue;
                    }

                    // Guid.Empty in the request means no version was pinned, so the version
                    // comparison is skipped.
                    if( topicRequest.TopicVersion != Guid.Empty && topicRequest.TopicVersion != topic.Version)
                    {
                        _logger.LogError("Topic validation failed because the task topic no longer matches connector topic \"{0}\".", topic.Name);
                        result.ErrorCount++;
                        continue;
                    }

                    if ( requestedAccess == DataTopic.AccessType.WriteOnly)
                    {
                        _logger.LogError("Topic [\"{0}\"] is write-only.", topic.Name);
                        result.ErrorCount++;
                        continue;
                    }

                    if (requestedAccess == DataTopic.AccessType.ReadOnly)
                    {
                        _logger.LogError("Topic [\"{0}\"] is not read-write.", topic.Name);
                        result.ErrorCount++;
                        continue;
                    }
                }
            }
            return result;
        }


        /// <summary>
        /// Counts the topics visible under an access filter. None uses the service's own count.
        /// Writable always yields 0. Every other filter counts each listed topic.
        /// </summary>
        public async Task<int> GetTopicCountAsync(DataTopicAccessFilterType accessFilter)
        {
            if (accessFilter == DataTopicAccessFilterType.None)
            {
                return await _topicService.GetTopicCount();
            }
            
            int count = 0;
            IEnumerable<IPC.Contracts.Topic> topics = await _topicService.GetTopicsAsync();
            foreach (var item in topics)
            {
                if (accessFilter == DataTopicAccessFilterType.Writable)
                {
                    // No write-only input topics for this module
                }
                else
                {
                    count++;
                }
            }
            return count;
        }

        /// <summary>
        /// Builds the topic list from _topicService, optionally limited to the ids in
        /// topicIdFilter. A null filter keeps every topic, while an empty list keeps none, because
        /// Contains is false for every id. Repeated ids in the filter collapse in the HashSet and
        /// never add a topic twice.
        /// </summary>
        public async Task<DataTopicCollection> GetTopicsAsync(  DataTopicAccessFilterType accessFilter,
                                                                List<int>? topicIdFilter)
        {
            HashSet<int>? filterIds = null;
            if ( topicIdFilter is not null)
            {
                filterIds = new HashSet<int>(topicIdFilter);
            }

            List<DataTopic> topics = new List<DataTopic>();
            IEnumerable<IPC.Contracts.Topic>? allTopics = await _topicService.GetTopicsAsync();
            foreach (var dataTopicInternal in allTopics)
            {
                if (filterIds is not null && !filterIds.Contains(dataTopicInternal.Id))
                {
                    continue;
                }

                switch (accessFilter)
                {
                    case DataTopicAccessFilterType.None:
                        topics.Add(TopicConverter.ToDataTopic(dataTopicInternal));
                        break;

                    case DataTopicAccessFilterType.Writable:
                        // No write-only input topics for this module
                        break;

                    // Readable and any unlisted filter value return the same topics as None.
                    default:
                        topics.Add(TopicConverter.ToDataTopic(dataTopicInternal));
                        break;
                }
            }
            return new DataTopicCollection() { DataTopics = topics };
        }

        public async Task<DataTopic?> GetTopicAsync(int topicId)
        {
            IPC.Contracts.Topic? dataTopicInternal = await _topicService.GetTopicByIdAsync(topicId);
            // An unknown id gives null.
            return dataTopicInternal is null ? null : TopicConverter.ToDataTopic(dataTopicInternal);
        }

        /// <summary>
        /// Returns an empty DataPointCollection for every topicId without looking the topic up, so
        /// an unknown id is not reported.
        /// </summary>
        public Task<DataPointCollection?> GetDataPointsAsync(int topicId)
        {
            List<DataPoint> dataPoints = new List<DataPoint>();
            return Task.FromResult(new DataPointCollection { DataPoints = dataPoints });
        }
        
        /// <summary>
        /// Resolves each id in order through _topicService and converts it. The first id the
        /// service does not know stops the loop, and the method returns null, dropping the topics
        /// already collected; repeated ids produce repeated entries. For ids [4, 9] with 9 unknown,
        /// the result is null, not a collection holding topic 4.
        /// </summary>
        public async Task<DataTopicCollection?> GetTagsAsync(List<int> topicIds)
        {
            List<DataTopic> topics = new List<DataTopic>();

            foreach (var topicId in topicIds)
            {
                var contractTopic = await _topicService.GetTopicByIdAsync(topicId);
                if (contractTopic is null)
                {
                    _logger.LogError("Invalid topic request. Try \"Refresh\" to view latest topics");
                    return null;
                }
                var topic = TopicConverter.ToDataTopic(contractTopic);
                topics.Add(topic);
            }
            
            return new DataTopicCollection { DataTopics = topics };
        }

        public void KeepAlive(ModuleActiveStateType activeState)
        {
            // The Active state is never forwarded to the data sink. Every other state is passed
            // through.
            if( activeState != ModuleActiveStateType.Active)
            {
                    _dataSinkService.KeepAlive(activeState);   
            }

        }
        
        /// <summary>
        /// Reads the FileVersion of the executing assembly's file on the first call and caches it
        /// in _moduleVersion.
        /// </summary>
        public string GetModuleVersion()
        {
            if (_moduleVersion is null)
            {
                var fileVersionInfo = System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location);
                _moduleVersion = fileVersionInfo.FileVersion;
            }
            return _moduleVersion;
        }
        
        /// <summary>
        /// Always reports protocol version 0.
        /// </summary>
        public int GetProtocolVersion()
        {
            return 0;
        }

        public bool ApplyTelemetrySettings(string? serviceInstanceNamePrefix,
            bool isTracingEnabled,
            bool isMeteringEnabled,
            bool isLoggingEnabled,
            Uri? endpointUrl,
            string? exportProtocol,
            int metricsExportIntervalMilliseconds,
            string? authenticationScheme,
            string? username,
            string? password,
            string? apiKeyHeaderName,
            string? apiKey)
        {
            // Passes every argument through to the telemetry service unchanged and returns its
            // success flag.
            return _telemetry.ApplySettings(
                serviceInstanceNamePrefix,
                isTracingEnabled,
                isMeteringEnabled,
                isLoggingEnabled,
                endpointUrl,
                exportProtocol,
                metricsExportIntervalMilliseconds,
                authenticationScheme,
                username,
                password,
                apiKeyHeaderName,
                apiKey);
        }
    }
}
