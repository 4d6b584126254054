/*
 * Serves topic metadata, topic validation and module housekeeping over the data terminal
 * interface. Topic lookups go through the topic service and are turned into data topics by the
 * method converter. Validation instead opens a unit of work to read methods and their web services
 * directly, and it can save caller-supplied credentials back to a web service. Keep-alive calls go
 * to the data sink service, and telemetry settings go to the telemetry component. The only state
 * kept between calls is the cached module version.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using Alrenex.Talvivex.Connector.SOAP.Api.Common;
using Alrenex.Talvivex.Connector.SOAP.Api.Interfaces;
using Alrenex.Talvivex.Common.Interfaces;
using Alrenex.Talvivex.Connector.SOAP.Persistence.Interfaces;
using System;
using System.Threading.Tasks;
using Alrenex.Talvivex.Common.Telemetry;
using Alrenex.Talvivex.Common.IPC.Contracts;
using Alrenex.Talvivex.Connector.SOAP.Persistence.Interfaces.DTO;

namespace Alrenex.Talvivex.Connector.SOAP.Api
{
    /// <summary>
    /// Application service layer for the SOAP connector. Exposes the IDataTerminal interface.
    /// </summary>
    public class DataTerminalService : IDataTerminal
    {
        protected ITopicService _topicService;

        protected ILogger _logger;
        protected IUnitOfWorkFactory _unitOfWorkFactory;
        private IDataSinkService _dataSinkService;
        private IConnectorTelemetry _telemetry;
        /// <summary>
        /// Holds the file version once it has been read, so later calls to GetModuleVersion skip
        /// the file lookup.
        /// </summary>
        private string _moduleVersion;

        /// <summary>
        /// Creates a new instance of <see cref="DataTerminalService"/>
        /// </summary>
        public DataTerminalService(IUnitOfWorkFactory unitOfWorkFactory, IDataSinkService dataSinkService, ITopicService topicService, ILogger logger, IConnectorTelemetry telemetry)
        {
            _unitOfWorkFactory = unitOfWorkFactory;
            _dataSinkService = dataSinkService;
            _topicService = topicService;
            _logger = logger;
            _telemetry = telemetry;
        }

        /// <inheritdoc />
        public async Task<DataTerminalValidationResult> ValidateTopicsAsync(List<SubscriptionTopic> topics, DataTopic.AccessType requestedAccess, List<DataTerminalCredentials> credentials)
        {
            // ErrorCount counts one for each rejected topic. RequiredCredentials stays unset
            // unless some Basic-auth service lacks usable credentials.
            var result = new DataTerminalValidationResult();
            result.ErrorCount = 0;
            // A null list returns the empty result at once, with ErrorCount 0 and no unit of work
            // opened.
            if (topics == null)
            {
                _logger.LogWarning("No topics defined in topic validation request.");
                return result;
            }

            using (var unitOfWork = _unitOfWorkFactory.Create())
            {
                // Dictionary to hold unique WebServices by service ID.
                var topicServices = new Dictionary<int, WebService>();
                // The first pass checks each topic and collects the web services that the found
                // topics belong to. The second pass works out credentials for each of those
                // services.
                foreach (SubscriptionTopic subscriptionTopic in topics)
                {
                    var method = await unitOfWork.MethodRepository.GetByIdAsync(subscriptionTopic.TopicId).ConfigureAwait(false);
                    // The branches are exclusive, so a topic adds at most one error. The checks
                    // run in this order: the method is missing, the TopicVersion is not
                    // Guid.Empty, then the access is WriteOnly or ReadOnly. Any other access with
                    // Guid.Empty passes.
                    if (method == null)
                    {
                        _logger.LogError("Topic validation failed for invalid topic ID [\"{0}\"].", subscriptionTopic.TopicId);
                        result.ErrorCount++;
                    }
                    else if (subscriptionTopic.TopicVersion != Guid.Empty)
                    {
                        _logger.LogError("Topic validation failed because the task topic no longer matches connector topic \"{0}\".", method.Name);
                        result.ErrorCount++;
                    }
                    else if (requestedAccess == DataTopic.AccessType.WriteOnly)
                    {
                        _logger.LogError("Topic [\"{0}\"] is write-only.", method.Name);
                        result.ErrorCount++;
                    }
                    else if (requestedAccess == DataTopic.AccessType.ReadOnly)
                    {
                        _logger.LogError("Topic [\"{0}\"] is not read-write.", method.Name);
                        result.ErrorCount++;
                    }

                    // The service is collected whenever the method exists, even if the topic was
                    // counted as an error above. Credentials can therefore still be requested for
                    // a rejected topic.
                    if (method != null)
                    {
                        // Add the WebService for the topic, avoiding duplicates.
                        var webService = await unitOfWork.WebServiceRepository.GetByIdAsync(method.WebServiceId).ConfigureAwait(false);
                        // Dictionary.Add throws on a duplicate key, so this check keeps topics
                        // that share a service from failing. For example, three topics on service
                        // 5 give one entry and at most one credentials request.
                        if (webService != null && !topicServices.ContainsKey(webService.Id))
                        {
                            topicServices.Add(webService.Id, webService);
                        }
                    }

                }

                // Build the required credentials list
                foreach (var entry in topicServices)
                {
                    var service = entry.Value;
                    // Only Basic authentication needs credentials. Every other authentication type
                    // falls to the default case and adds nothing.
                    switch (service.Authentication)
                    {
                        case WebService.AuthenticationType.Basic:
                            DataTerminalCredentials credentialsToAdd = null;
                            // First see if the web service has valid credentials already set up.
                            if (service.StoreCredentials && !string.IsNullOrEmpty(service.Username) && !string.IsNullOrEmpty(service.Password))
                            {
                                credentialsToAdd = new DataTerminalCredentials();
                                credentialsToAdd.SubjectId = service.Id;
                                credentialsToAdd.SubjectName = service.Name;
                                credentialsToAdd.Username = service.Username;
                                credentialsToAdd.Password = service.Password;
                            }
                            else
                            {
                                // See if the caller passed in the required credentials.
                                if (credentials != null)
                                {
                                    foreach (var creds in credentials)
                                    {
                                        // The first caller entry whose SubjectId matches the
                                        // service is used, and any later duplicates are ignored
                                        // because of the break.
                                        if (creds.SubjectId == service.Id)
                                        {
                                            // With StoreCredentials set, the caller's username and
                                            // password are copied onto the service and the flag is
                                            // turned on. The copy comes before SaveChangesAsync so
                                            // that the save, in the same unit of work that loaded
                                            // the service, includes them.
                                            if (creds.StoreCredentials)
                                            {
                                                service.Username = creds.Username;
                                                service.Password = creds.Password;
                                            }
                                            credentialsToAdd = creds;
                                            if (creds.StoreCredentials)
                                            {
                                                service.StoreCredentials = true;
                                                await unitOfWork.SaveChangesAsync().ConfigureAwait(false);
                                            }
                                            break;
                                        }
                                    }
                                }

                                // Add the web service to the list of required credentials
                                if (credentialsToAdd == null)
                                {
                                    credentialsToAdd = new DataTerminalCredentials();
                                    credentialsToAdd.SubjectId = service.Id;
                                    credentialsToAdd.SubjectName = service.Name;
                                    if (result.RequiredCredentials == null)
                                    {
                                        // The list is created on first need, so it stays null when
                                        // no service needs credentials.
                                        result.RequiredCredentials = new List<DataTerminalCredentials>();
                                    }
                                    result.RequiredCredentials.Add(credentialsToAdd);
                                }
                            }

                            credentialsToAdd = null;
                            break;

                        default:
                            // No further action required.
                            break;
                    }
                }
            }
            return result;
        }

        /// <inheritdoc />
        public async Task<int> GetTopicCountAsync(DataTopicAccessFilterType accessFilter)
        {
            // None uses the service count directly. The other filters load every topic and count in
            // memory.
            if (accessFilter == DataTopicAccessFilterType.None)
            {
                // This uses the topic service's own count instead of loading the topics.
                return await _topicService.GetTopicCount().ConfigureAwait(false);
            }

            // Filters are not currently used in the UI, so filter in memory.
            int filteredCount = 0;
            var topics = await _topicService.GetTopicsAsync().ConfigureAwait(false);
            foreach (var topic in topics)
            {
                switch (accessFilter)
                {
                    // Readable and Writable never match, so the count is 0 for them. Other values
                    // count every topic.
                    case DataTopicAccessFilterType.Readable:
                    case DataTopicAccessFilterType.Writable:
                        // No current support for read-only or write-only
                        break;

                    default:
                        filteredCount++;
                        break;
                }
            }
            return filteredCount;
        }

        /// <inheritdoc />
        public async Task<DataTopicCollection> GetTopicsAsync(DataTopicAccessFilterType accessFilter, List<int> topicIdFilter)
        {
            // A null topicIdFilter means no ID filtering. An empty list gives an empty set, so no
            // topic passes. Duplicate IDs collapse in the HashSet.
            HashSet<int> filterIds = null;
            if (topicIdFilter != null)
            {
                filterIds = new HashSet<int>(topicIdFilter);
            }

            List<DataTopic> topics = new List<DataTopic>();
            var topicsEnumerable = await _topicService.GetTopicsAsync().ConfigureAwait(false);
            // Results keep the order in which the topic service returns topics. Readable and
            // Writable add nothing, so for those filters the collection is always empty.
            foreach (var topic in topicsEnumerable)
            {
                // Filter out topics that don't have one of the specified IDs
                if (filterIds != null && !filterIds.Contains(topic.Id))
                    continue;

                switch (accessFilter)
                {
                    case DataTopicAccessFilterType.Readable:
                    case DataTopicAccessFilterType.Writable:
                        // No current support for read-only or write-only
                        break;

                    default:
                        topics.Add(MethodConverter.ToDataTopic(topic));
                        break;
                }
            }
            return new DataTopicCollection{ DataTopics = topics };
        }

        /// <inheritdoc />
        public async Task<DataTopic> GetTopicAsync(int topicId)
        {
            // The topic is looked up by ID and converted directly, with no null check in this
            // method.
            return MethodConverter.ToDataTopic(await _topicService.GetTopicByIdAsync(topicId).ConfigureAwait(false));
        }

        /// <inheritdoc />
        public Task<DataPointCollection> GetDataPointsAsync(int topicId)
        {
            // The collection is always empty, whatever topicId is passed.
            List<DataPoint> tags = new List<DataPoint>();

            return Task.FromResult(new DataPointCollection() { DataPoints = tags});
        }

        /// <inheritdoc />
        public async Task<DataTopicCollection> GetTagsAsync(List<int> topicIds)
        {
            var topics = new List<DataTopic>();
            // A null topicIds list throws a NullReferenceException when enumerated. Topics are
            // fetched one at a time in the given order.
            foreach (var topicId in topicIds)
            {
                var method = await _topicService.GetTopicByIdAsync(topicId).ConfigureAwait(false);
                if (method == null)
                {
                    _logger.LogError("Invalid topic request. Try \"Refresh\" to view latest topics");
                    // The first unknown ID returns null for the whole request, and topics already
                    // converted are dropped. For example, IDs [3, 99] with 99 missing give null,
                    // not a collection holding topic 3.
                    return null;
                }

                DataTopic topic = MethodConverter.ToDataTopic(method);
                topics.Add(topic);
            }

            return new DataTopicCollection() { DataTopics = topics };
        }

        /// <inheritdoc />
        public void KeepAlive(ModuleActiveStateType activeState)
        {
            // Inactive states are not forwarded to the data sink. Every other state is.
            if (activeState != ModuleActiveStateType.Inactive)
            {
                _dataSinkService.KeepAlive(activeState);
            }
        }

        public string GetModuleVersion()
        {
            if (_moduleVersion == null)
            {
                // The version comes from the file version resource of the assembly running this
                // code, read from its Location path.
                var fileVersionInfo = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
                // If FileVersion is null the cache stays empty, so the lookup is repeated on the
                // next call.
                _moduleVersion = fileVersionInfo.FileVersion;
            }
            return _moduleVersion;
        }

        /// <inheritdoc />
        public int GetProtocolVersion()
        {
            // The protocol version is fixed at 0.
            return 0;
        }

        /// <inheritdoc />
        public bool ApplyTelemetrySettings(string serviceInstanceNamePrefix,
                                           bool isTracingEnabled,
                                           bool isMeteringEnabled,
                                           bool isLoggingEnabled,
                                           Uri endpointUrl,
                                           string exportProtocol,
                                           int metricsExportIntervalMilliseconds,
                                           string authenticationScheme,
                                           string username,
                                           string password,
                                           string apiKeyHeaderName,
                                           string apiKey)
        {
            // Every argument is passed unchanged to the telemetry component, and its bool result
            // is returned as is.
            return _telemetry.ApplySettings(serviceInstanceNamePrefix,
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
