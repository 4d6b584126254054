/*
 * Client side of one link to a downstream status provider. It owns a ClientTcpStream that
 * dispatches back into this object, and it forwards connect, incoming-request and disconnect
 * events to the given IStatusProvider one at a time under a single-slot semaphore.
 * SetStreamingOptions is the one outbound call: it serializes the request, awaits the reply on the
 * same channel and deserializes it. Start and Stop pass straight through to the channel.
 */
using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Alrenex.Talvivex.Common.Interfaces;
using Alrenex.Talvivex.Common.IPC;
using Alrenex.Talvivex.Common.IPC.Client;
using Alrenex.Talvivex.Common.IPC.Contracts;
using Alrenex.Talvivex.Common.IPC.Contracts.StatusProviderRequests;

namespace Alrenex.Talvivex.Common.Status;

public class StatusMonitorServiceRpc : ITargetDispatchConcurrent
{
    private IChannel _channel;
    private IStatusProvider _statusProvider;
    private readonly SemaphoreSlim _semLock = new SemaphoreSlim(1, 1);
    
    public StatusMonitorServiceRpc(uint channelId, string name, Guid serviceInstanceId, IPAddress? serviceIpAddress,
        IStatusProvider statusProvider, IServiceEndpoints serviceEndpoints, ILogger logger)
    {
        _statusProvider = statusProvider;
        
        var channel = new ClientTcpStream(
            channelId,
            name,
            serviceInstanceId,
            this,
            serviceEndpoints,
            logger,
            30000,
            15000,
            true);
        
        if (serviceIpAddress != null)
        {
            channel.SetServerIpAddress(serviceIpAddress);
        }
        
        _channel = channel;
    }

    public void Start()
    {
        _channel.Start();
    }

    public void Stop()
    {
        _channel.Stop();
    }

    public async Task<int> SetStreamingOptions(IPC.Contracts.StatusProviderRequests.StreamingOptions options)
    {
        var request = new SetStreamingOptionsRequest() { options = options };
        var requestData = IPC.Serializer.Serialize(request);

        var responseData = await _channel.SendAndReceiveAsync(
            IPC.Contracts.Common.TargetIdStatusProvider,
            IPC.Contracts.Common.StatusProviderOpIdSetStreamingOptions,
            requestData).ConfigureAwait(false);
        var response = IPC.Serializer.Deserialize<SetStreamingOptionsResponse>(responseData);
        
        // The deserialized response is not inspected, so the caller gets 0 whenever a reply
        // arrives, while send or receive failures surface as a faulted task.
        return 0;
    }

    // TargetDispatcher
    public async Task OnChannelConnected(IChannel channel)
    {
        try
        {
            await _semLock.WaitAsync();
            _statusProvider.OnStatusProviderConnected(channel);
        }
        finally
        {
            _semLock.Release();
        }
    }

    public async Task DispatchToTarget(IChannel channel, RpcRoute route, byte[]? payload)
    {
        try
        {
            await _semLock.WaitAsync();
            // The semaphore stays held for the whole awaited dispatch, so a slow handler delays
            // connect and disconnect notifications on this channel.
            await _statusProvider.DispatchToTarget(channel, route, payload);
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
            _statusProvider.OnStatusProviderDisconnected(channel);
        }
        finally
        {
            _semLock.Release();
        }
    }
}
