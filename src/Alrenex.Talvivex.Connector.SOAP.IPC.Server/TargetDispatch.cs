/*
 * Routes each incoming RPC message to one of five operation dispatchers by the route's target id,
 * and passes channel connect and disconnect events to three of them: topics, data terminal and
 * data sink. One SemaphoreSlim with a single slot is shared by all three entry points, so a
 * dispatch, a connect and a disconnect never overlap. A dispatch holds the lock across the whole
 * awaited handler call, including the reply it sends. An unknown target id throws while the lock
 * is held, and every path releases the lock in its finally block.
 */
using Alrenex.Talvivex.Common.IPC;
using Alrenex.Talvivex.Common.IPC.Contracts;
using Alrenex.Talvivex.Common.Interfaces;
using System;

using System.Threading.Tasks;

namespace Alrenex.Talvivex.Connector.SOAP.IPC.Server
{
    public class TargetDispatch : ITargetDispatchConcurrent
    {
        private IOperationDispatchConcurrent _webServiceServiceDispatch;

        private IOperationDispatchConcurrent _topicServiceDispatch;

        private IOperationDispatchConcurrent _dataTerminalDispatch;

        private IOperationDispatchConcurrent _dataSinkDispatch;

        private IOperationDispatchConcurrent _projectServiceDispatch;

        private ILogger _logger;

        /// <summary>
        /// Used as an async mutex that serializes every call into this class and into the
        /// dispatchers it forwards to.
        /// </summary>
        private System.Threading.SemaphoreSlim _semLock;

        public TargetDispatch(IOperationDispatchConcurrent webServiceServiceDispatch, IOperationDispatchConcurrent topicServiceDispatch, IOperationDispatchConcurrent dataTerminalDispatch, IOperationDispatchConcurrent dataSinkDispatch, IOperationDispatchConcurrent projectServiceDispatch, ILogger logger)
        {
            _webServiceServiceDispatch = webServiceServiceDispatch;
            _topicServiceDispatch = topicServiceDispatch;
            _dataTerminalDispatch = dataTerminalDispatch;
            _dataSinkDispatch = dataSinkDispatch;
            _projectServiceDispatch = projectServiceDispatch;
            _logger = logger;
            // Initial count 1 and maximum 1: the first WaitAsync goes through at once, and each
            // later caller waits until the holder calls Release.
            _semLock = new System.Threading.SemaphoreSlim(1, 1);
        }

        public async Task OnChannelConnected(IChannel channel)
        {
            try
            {
                // ConfigureAwait(false) lets the rest of the method run without returning to the
                // caller's synchronization context.
                await _semLock.WaitAsync().ConfigureAwait(false);

                // Notifications go in a fixed order. If one dispatcher throws, the ones after it
                // are not notified, and the exception reaches the caller after the lock is
                // released.
                _topicServiceDispatch.OnChannelConnected(channel);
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
                await _semLock.WaitAsync().ConfigureAwait(false);

                // Same order as on connect, under the same lock, so a disconnect cannot interleave
                // with a dispatch still running for that channel.
                _topicServiceDispatch.OnChannelDisconnected(channel);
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
                await _semLock.WaitAsync().ConfigureAwait(false);

                // Example: a route whose TargetId equals the TopicsDispatch value goes only to the
                // topic dispatcher. The int that DispatchToOperation returns is discarded.
                switch (route.TargetId)
                {
                    case (ushort)TargetId.WebServicesDispatch:
                        await _webServiceServiceDispatch.DispatchToOperation(stream, route, payload).ConfigureAwait(false);
                        break;
                    case (ushort)TargetId.TopicsDispatch:
                        await _topicServiceDispatch.DispatchToOperation(stream, route, payload).ConfigureAwait(false);
                        break;
                    case (ushort)TargetId.DataSinkDispatch:
                        await _dataSinkDispatch.DispatchToOperation(stream, route, payload).ConfigureAwait(false);
                        break;
                    case (ushort)TargetId.DataTerminalDispatch:
                        await _dataTerminalDispatch.DispatchToOperation(stream, route, payload).ConfigureAwait(false);
                        break;
                    case (ushort)TargetId.ProjectServiceDispatch:
                        await _projectServiceDispatch.DispatchToOperation(stream, route, payload).ConfigureAwait(false);
                        break;
                    default:
                        // The message includes the numeric id, for example "Invalid target ID 42".
                        // The finally block still runs, so the lock is released.
                        throw new InvalidOperationException("Invalid target ID " + route.TargetId);
                }
            }
            finally
            {
                // Releasing in finally means a handler that throws does not keep the slot, which
                // would otherwise block every later call.
                _semLock.Release();
            }
        }
    }
}
