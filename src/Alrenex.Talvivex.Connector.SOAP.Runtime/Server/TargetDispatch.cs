/*
 * Forwards IPC channel connect and disconnect events and routed RPC payloads to the
 * platform-service operation dispatcher. A single-slot semaphore serializes all three entry
 * points, so only one event or dispatch runs at a time.
 */
using Alrenex.Talvivex.Common.IPC.Contracts;
using Alrenex.Talvivex.Connector.SOAP.IPC.Contracts;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Alrenex.Talvivex.Connector.SOAP.Runtime.Server
{
    public class TargetDispatch : ITargetDispatchConcurrent
    {
        private IOperationDispatchConcurrent _platformServiceDispatch;

        /// <summary>
        /// Both the initial and maximum counts are one, so this acts as an async mutex. It stays
        /// held across the awaited dispatch, so a long operation delays every later connect,
        /// disconnect or call.
        /// </summary>
        private SemaphoreSlim _semLock;

        public TargetDispatch(IOperationDispatchConcurrent platformServiceDispatch)
        {
            _platformServiceDispatch = platformServiceDispatch;
            _semLock = new SemaphoreSlim(1, 1);
        }

        public async Task OnChannelConnected(IChannel channel)
        {
            try
            {
                await _semLock.WaitAsync().ConfigureAwait(false);
                _platformServiceDispatch.OnChannelConnected(channel);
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
                _platformServiceDispatch.OnChannelDisconnected(channel);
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
                // Only the platform service target is accepted here. Any other target ID throws,
                // and the finally block still releases the semaphore.
                if (route.TargetId == CommonSOAP.TargetIdPlatformService)
                {
                    await _platformServiceDispatch.DispatchToOperation(stream, route, payload).ConfigureAwait(false);
                    return;
                }

                throw new InvalidOperationException("Invalid target ID " + route.TargetId);

            }
            finally
            {
                _semLock.Release();
            }
        }

    }
}
