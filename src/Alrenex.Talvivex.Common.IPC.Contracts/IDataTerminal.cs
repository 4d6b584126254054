/*
 * Terminal operations: validate requested topics against an access type and credentials, list and
 * count topics by access filter, fetch tags and data points, and report module and protocol
 * versions. KeepAlive passes the module's active state, and ApplyTelemetrySettings takes tracing,
 * metering, logging, endpoint and authentication settings in one call and returns a bool.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Alrenex.Talvivex.Common.IPC.Contracts
{
    public interface IDataTerminal
    {
        Task<DataTerminalValidationResult> ValidateTopicsAsync(List<SubscriptionTopic> topics, DataTopic.AccessType requestedAccess, List<DataTerminalCredentials> credentials);
        Task<DataTopic> GetTopicAsync(int topicId);
        /// <summary>
        /// Takes a list of topic ids besides the access filter; IDataTerminalRpc.GetTopicsAsync
        /// takes only the filter.
        /// </summary>
        Task<DataTopicCollection> GetTopicsAsync(DataTopicAccessFilterType accessFilter, List<int> topicIdFilter);
        Task<int> GetTopicCountAsync(DataTopicAccessFilterType accessFilter);
        Task<DataTopicCollection> GetTagsAsync(List<int> topicIds);
        Task<DataPointCollection> GetDataPointsAsync(int topicId);
        void KeepAlive(ModuleActiveStateType activeState);
        string GetModuleVersion();
        int GetProtocolVersion();
        bool ApplyTelemetrySettings(string serviceInstanceNameSuffix, bool isTracingEnabled, bool isMeteringEnabled, bool isLoggingEnabled, Uri endpointUrl, string protocol, int metricsExportIntervalMilliseconds, string authenticationScheme, string username, string password, string apiKeyHeaderName, string apiKey);
    }
}
