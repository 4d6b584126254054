using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using Alrenex.Talvivex.Common.Interfaces;
using Alrenex.Talvivex.Common.IPC.Contracts;
using Alrenex.Talvivex.Common.IPC.Server;
using Alrenex.Talvivex.Common.Telemetry;
using Alrenex.Talvivex.Connector.SOAP.Ops.Interfaces;

namespace Alrenex.Talvivex.Connector.SOAP.Ops
{
    /// <summary>
    /// One receive session of the platform: holds a proxy (runtime endpoint) per web service and
    /// turns each transaction of written values into method calls, answering with the outputs.
    /// </summary>
    public class DataSink : IDataSinkSpecialization
    {
        /// <summary>
        /// The module state last reported by the platform, shared by all data sinks.
        /// </summary>
        public static ModuleActiveStateType ActiveState { get; set; }

        private IWebServiceProxyContainer _proxyContainer;
        private IDataSinkResultDispatch _resultDispatch;
        private string _clientName;
        private string _moduleName;
        private ILogger _logger;
        private IConnectorTelemetry _telemetry;
        private Dictionary<int, IWebServiceProxy> _proxies = new Dictionary<int, IWebServiceProxy>();
        private Dictionary<int, SinkTag> _tagMap = new Dictionary<int, SinkTag>();

        public DataSink(IWebServiceProxyContainer proxyContainer, IDataSinkResultDispatch resultDispatch, string clientName, string moduleName, ILogger logger, IConnectorTelemetry telemetry)
        {
            _proxyContainer = proxyContainer;
            _resultDispatch = resultDispatch;
            _clientName = clientName;
            _moduleName = moduleName;
            _logger = logger;
            _telemetry = telemetry;
        }

        /// <summary>
        /// Takes a proxy for every web service, creating its runtime endpoint when the proxy is new.
        /// On failure the proxies taken so far are released and the error is rethrown.
        /// </summary>
        public async Task PrepareDataSink(List<WebService> webServices, List<Topic> topics, Dictionary<int, SinkTag> tagMap, List<DataTerminalCredentials> credentials)
        {
            _tagMap = tagMap;
            try
            {
                foreach (var webService in webServices)
                {
                    _proxyContainer.GetOrCreateProxy(webService.Id, webService.Name, webService.Authentication,
                        WebServiceProxyContainer.GetSubjectCredentials(webService.Id, credentials),
                        webService.OauthAuthorizationUrl, webService.OauthClientId, webService.OauthClientSecret,
                        out var proxy, out var isNewProxy);
                    _proxies.Add(webService.Id, proxy);
                    if (isNewProxy)
                        await proxy.InitAsync(webService.WsdlParts, webService.FollowRedirects, webService.AcceptInvalidCertificates, webService.EnableCallLogs).ConfigureAwait(false);
                }
            }
            catch
            {
                Dispose();
                throw;
            }

            _logger.LogInfo("{0} data sink for {1} prepared with {2} topic(s).", _moduleName, _clientName, topics.Count);
        }

        /// <summary>
        /// Calls the method of each topic that has values in this transaction and sends one result
        /// with all outputs (-1 when a value or a call failed). Returns 1: the result is sent here.
        /// </summary>
        public async Task<int> ReceiveData(IChannel channel, uint clientId, uint transactionId, DateTime transactionTimestamp, List<DataValue> values)
        {
            using var activity = _telemetry?.StartActivity("SOAP data sink call", ActivityKind.Client);
            var resultCode = 0;
            var valuesByTopic = new Dictionary<Topic, List<DataValue>>();
            foreach (var value in values)
            {
                if (!_tagMap.TryGetValue(value.valueId, out var sinkTag))
                {
                    _logger.LogWarning("Data sink for {0} received a value for unknown tag ID {1}.", _clientName, value.valueId);
                    resultCode = -1;
                    continue;
                }
                if (!valuesByTopic.TryGetValue(sinkTag.Topic, out var topicValues))
                    valuesByTopic.Add(sinkTag.Topic, topicValues = new List<DataValue>());
                topicValues.Add(value);
            }

            var returnValues = new List<DataValue>();
            foreach (var entry in valuesByTopic)
            {
                var outputs = await entry.Key.CallAsync(_proxies[entry.Key.WebServiceId], entry.Value).ConfigureAwait(false);
                if (outputs == null)
                    resultCode = -1;
                else
                    returnValues.AddRange(outputs);
            }

            _resultDispatch.SendDataSinkResult(channel, transactionId, resultCode, returnValues);
            return 1;
        }

        public void Dispose()
        {
            foreach (var proxy in _proxies.Values)
                _proxyContainer.RemoveProxy(proxy);
            _proxies.Clear();
        }
    }
}
