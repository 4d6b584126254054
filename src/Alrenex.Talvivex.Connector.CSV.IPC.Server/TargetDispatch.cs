/*
 * Routes each incoming IPC request to one of six operation dispatchers, chosen by the route's
 * target ID, and forwards channel connect and disconnect events to them. A single semaphore guards
 * all three entry points, so requests and channel events are handled one at a time, in whatever
 * order they acquire it, even when several channels are active. The dispatchers are injected, so
 * this class only selects and sequences. The operation-level dispatcher decodes the payload and
 * replies on the channel.
 */
using Alrenex.Talvivex.Common.IPC.Contracts;
using Alrenex.Talvivex.Common.Interfaces;
using Alrenex.Talvivex.Connector.CSV.IPC.Contracts;
using CommonIds = Alrenex.Talvivex.Common.IPC.Contracts.Common;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Alrenex.Talvivex.Connector.CSV.IPC.Server
{
    public class TargetDispatch : ITargetDispatchConcurrent
    {
        private IOperationDispatchConcurrent _settingsServiceDispatch;
        private IOperationDispatchConcurrent _topicServiceDispatch;
        private IOperationDispatchConcurrent _storageServiceDispatch;
        private IOperationDispatchConcurrent _dataTerminalDispatch;
        private IOperationDispatchConcurrent _dataSinkDispatch;
        private IOperationDispatchConcurrent _projectServiceDispatch;
        private ILogger _logger;

        /// <summary>
        /// Created with a count of 1 so it acts as an async mutex: while one dispatch awaits a
        /// service call, every other dispatch and channel event waits behind it.
        /// </summary>
        private SemaphoreSlim _semLock;

        public TargetDispatch(
            IOperationDispatchConcurrent settingsServiceDispatch,
            IOperationDispatchConcurrent topicServiceDispatch,
            IOperationDispatchConcurrent storageServiceDispatch,
            IOperationDispatchConcurrent dataTerminalDispatch,
            IOperationDispatchConcurrent dataSinkDispatch,
            IOperationDispatchConcurrent projectServiceDispatch,
            ILogger logger)
        {
            _settingsServiceDispatch = settingsServiceDispatch;
            _topicServiceDispatch = topicServiceDispatch;
            _storageServiceDispatch = storageServiceDispatch;
            _dataTerminalDispatch = dataTerminalDispatch;
            _dataSinkDispatch = dataSinkDispatch;
            _projectServiceDispatch = projectServiceDispatch;
            _logger = logger;
            _semLock = new SemaphoreSlim(1, 1);
        }

        public async Task OnChannelConnected(IChannel channel)
        {
            try
            {
                await _semLock.WaitAsync();
                // Notifies settings, topic, storage, data terminal and data sink in that order.
                // The project dispatcher receives only routed operations, not channel events.
                _settingsServiceDispatch.OnChannelConnected(channel);
                _topicServiceDispatch.OnChannelConnected(channel);
                _storageServiceDispatch.OnChannelConnected(channel);
                _dataTerminalDispatch.OnChannelConnected(channel);
                _dataSinkDispatch.OnChannelConnected(channel);
            }
            finally
            {
                _semLock.Release();
            }
        }

        public async Task OnChannelDisconnected(IChannel channel)
        {
            try
            {
                await _semLock.WaitAsync();
                // Uses the same order as on connect and the same lock, so a disconnect cannot
                // interleave with a request that is being dispatched.
                _settingsServiceDispatch.OnChannelDisconnected(channel);
                _topicServiceDispatch.OnChannelDisconnected(channel);
                _storageServiceDispatch.OnChannelDisconnected(channel);
                _dataTerminalDispatch.OnChannelDisconnected(channel);
                _dataSinkDispatch.OnChannelDisconnected(channel);
            }
            finally
            {
                _semLock.Release();
            }
        }

        public async Task DispatchToTarget(IChannel stream, RpcRoute route, byte[] payload)
        {
            try
            {
                await _semLock.WaitAsync();
                // Settings, topics and storage use connector-specific IDs from CommonCSV, while
                // data sink, data terminal and project use the shared IDs.
                switch (route.TargetId)
                {
                    case CommonCSV.TargetIdSettings:
                        // The integer each dispatcher returns is discarded here, so only
                        // exceptions affect the outcome.
                        await _settingsServiceDispatch.DispatchToOperation(stream, route, payload);
                        break;
                    case CommonCSV.TargetIdTopics:
                        await _topicServiceDispatch.DispatchToOperation(stream, route, payload);
                        break;
                    case CommonCSV.TargetIdStorage:
                        await _storageServiceDispatch.DispatchToOperation(stream, route, payload);
                        break;
                    case CommonIds.TargetIdDataSink:
                        await _dataSinkDispatch.DispatchToOperation(stream, route, payload);
                        break;
                    case CommonIds.TargetIdDataTerminal:
                        await _dataTerminalDispatch.DispatchToOperation(stream, route, payload);
                        break;
                    case CommonIds.TargetIdProject:
                        await _projectServiceDispatch.DispatchToOperation(stream, route, payload);
                        break;
                    default:
                        // An unknown target throws inside the try, so the finally still releases
                        // the lock and later requests are not blocked.
                        throw new InvalidOperationException("Invalid target ID " + route.TargetId.ToString());
                }
            }
            finally
            {
                _semLock.Release();
            }
        }
    }
}
