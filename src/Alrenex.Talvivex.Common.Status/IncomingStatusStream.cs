/*
 * Per-channel state for one downstream status provider: whether it is connected, the RPC client
 * that reaches it, and a bounded history of received log message ids used to drop duplicates. The
 * constructor calls Reset, so both collections exist from the start, and Reset also restamps
 * StartTime and clears the one-time warning flag.
 */
using System;
using System.Collections.Generic;
using Alrenex.Talvivex.Common.Interfaces;
using Alrenex.Talvivex.Common.IPC.Client;
using Alrenex.Talvivex.Common.IPC.Contracts;
using Alrenex.Talvivex.Common.IPC.Contracts.StatusProviderRequests;
using Alrenex.Talvivex.Common.IPC.Contracts.StatusReceiverRequests;
using Alrenex.Talvivex.Common.IPC.Server;

namespace Alrenex.Talvivex.Common.Status;

public class IncomingStatusStream
{
    public bool IsConnected = false;
    public bool WarnedAboutMissingStreamingOptions = false;
    
    // Common members
    public uint ChannelId;
    public DownstreamStatusProvider Provider;
    public StatusMonitorServiceRpc Service;
    public DateTime StartTime;
    
    // Log messages
    public HashSet<uint> LogMessageIdsReceived;
    /// <summary>
    /// Ids in arrival order, so the front entry is the first evicted once the cap is exceeded.
    /// </summary>
    public List<uint> LogMessageIdList;
    public uint NextLogMessageId = 0;
    
    public IncomingStatusStream(uint channelId, DownstreamStatusProvider provider, StatusMonitorServiceRpc service)
    {
        IsConnected = false;
        ChannelId = channelId;
        Service = service;
        Provider = provider;
        Reset();
    }

    public void Reset()
    {
        StartTime = DateTime.UtcNow;
        WarnedAboutMissingStreamingOptions = false;
        LogMessageIdsReceived = new HashSet<uint>();
        LogMessageIdList = new List<uint>();
        NextLogMessageId = 0;
    }
}
