/*
 * Relays log messages from this process and from downstream status providers to every client
 * connected to its own TCP server. Local messages arrive through the log relay callback.
 * Downstream messages arrive through one StatusMonitorServiceRpc per provider, which calls back
 * into DispatchToTarget, OnStatusProviderConnected and OnStatusProviderDisconnected here. Both
 * paths drop level 0, renumber each message, push it into a newest-first cache of 150 and send it
 * to all outgoing streams. A new client gets the cached backlog once, when it sets streaming
 * options, and when downstream status is enabled a background thread pushes the current options to
 * connected providers.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Alrenex.Talvivex.Common.Interfaces;
using Alrenex.Talvivex.Common.Logging;
using Alrenex.Talvivex.Common.IPC;
using Alrenex.Talvivex.Common.IPC.Client;
using Alrenex.Talvivex.Common.IPC.Contracts;
using Alrenex.Talvivex.Common.IPC.Contracts.StatusProviderRequests;
using Alrenex.Talvivex.Common.IPC.Contracts.StatusReceiverRequests;
using Alrenex.Talvivex.Common.IPC.Server;

namespace Alrenex.Talvivex.Common.Status;

/// <summary>
/// Acts as a relay for status streaming requests, though can use ONLY the supplied status node data
/// </summary>
public class StatusProviderService : IStatusProvider, IStatusReceiver, ITargetDispatchConcurrent
{
	private string _name;
	
	/// <summary>
	/// Only when this is true does Start launch the monitoring thread, and only then are options
	/// pushed downstream.
	/// </summary>
	private bool _hasDownstreamStatus;
	private int _statusRelayServerPort;

	// Status nodes
	private Dictionary<int, StatusNode> _statusNodes;
	private Thread _monitoringThread;
	private bool _terminate;
	/// <summary>
	/// Signalled by Stop, and shared with the monitoring thread's waits so they end early.
	/// </summary>
	private ManualResetEvent _terminateEvent;
	
	private readonly SemaphoreSlim _semLock = new SemaphoreSlim(1, 1);
	
	private StatusNode _rootNode;
	
	private ServerTcpStream    _outgoingStatusServer;
	
	private const int RootNodeId = 1;

	/// <summary>
	/// Written during request handling and read by the monitoring thread without a lock.
	/// </summary>
	private volatile StreamingOptions _streamingOptions;
    private ManualResetEvent _streamingOptionsChangeEvent;
    
	private IServiceEndpoints _serviceEndpoints;
    private ILogger _logger;

    public const int MaxNumLogMessagesToCache = 150;
    public const int MaxNumDownstreamLogMessagesToCache = 150;
    
    /// <summary>
    /// The array has four entries, and its length caps message levels at 3.
    /// </summary>
    private string[] LogLevelStrings = { "dgb", "inf", "wrn", "err" };
    
    private List<LogMessage> _logMessages;
    /// <summary>
    /// Incremented only under _lockOutgoingStreams, so cached and sent messages get unique, rising
    /// ids that replace any id a downstream sender used.
    /// </summary>
    private uint _nextLogMessageId;
    
    private Dictionary<uint, IncomingStatusStream> _incomingStreams;
    /// <summary>
    /// Guards _incomingStreams and each stream's id history, while _lockOutgoingStreams guards
    /// _outgoingStreams, _logMessages and _nextLogMessageId.
    /// </summary>
    private object _lockIncomingStreams;
    
    private Dictionary<uint, OutgoingStatusStream> _outgoingStreams;
    private object _lockOutgoingStreams;
    
    // Funcs
    
	public StatusProviderService(
		Guid instanceId,
		string name, 
		bool hasDownstreamStatus, 
		int statusRelayServerPort, 
		IServiceEndpoints serviceEndpoints, 
		ILogger logger, 
        ILogMessageRelay logMessageRelay)
	{
		_name = name;
		_hasDownstreamStatus = hasDownstreamStatus;
		_statusRelayServerPort    = statusRelayServerPort;
		
		_serviceEndpoints = serviceEndpoints;
		_logger = logger;

        logMessageRelay.SetCallback(OnLogMessageReceived);

        _logMessages = new List<LogMessage>();
        _nextLogMessageId = 0;

        _incomingStreams = new Dictionary<uint, IncomingStatusStream>();
        _lockIncomingStreams = new object();
        
        _outgoingStreams = new Dictionary<uint, OutgoingStatusStream>();
        _lockOutgoingStreams = new object();
		
		_terminateEvent = new ManualResetEvent(false);

		_streamingOptionsChangeEvent = new ManualResetEvent(false);

		// The server dispatches every client request, connect and disconnect to this object.
		_outgoingStatusServer = new ServerTcpStream(
            serviceEndpoints,
			instanceId,
            name,
			_statusRelayServerPort,
			this,
			logger);
		
		InitRootNodes();
	}

	public void SetListenIpAddress(IPAddress ipAddress)
	{
		_outgoingStatusServer.SetListenIpAddress(ipAddress);
	}

	public void AddDownstreamStatusProvider(uint channelId, DownstreamStatusProvider provider)
	{
		lock(_lockIncomingStreams)
		{
			var monitorService = new StatusMonitorServiceRpc(
				channelId,
				$"Status Monitor for {provider.Name}", 
				provider.ServiceId,
				provider.ServiceIpAddress, 
				this,
				_serviceEndpoints,
				_logger);

			// A duplicate channelId makes Dictionary.Add throw before Start, which leaves the
			// just-built client unstarted.
			_incomingStreams.Add(channelId, new IncomingStatusStream(channelId, provider, monitorService));
			monitorService.Start();
		}
	}

	public void RemoveDownstreamStatusProvider(uint channelId)
	{
		lock(_lockIncomingStreams)
		{
			if (_incomingStreams.TryGetValue(channelId, out var stream))
			{
				// The client is stopped before its entry is dropped, while the lock is still held.
				stream.Service.Stop();
				_incomingStreams.Remove(channelId);
			}
		}
	}

	private void InitRootNodes()
	{
		_statusNodes = new Dictionary<int, StatusNode>();
		// The root has id 1 and no parent, and its own status starts at Ok.
		_rootNode    = new StatusNode(null, RootNodeId, "Root", true);
		_rootNode.InnerStatus = StatusNode.StatusType.Ok;
		
		_statusNodes.Add(_rootNode.Id, _rootNode);
	}

	private void OnDownstreamLogMessagesReceived(uint channelId, List<LogMessage> downstreamLogMessages)
	{
		// Runs on the thread pool, so DispatchToTarget returns and releases its semaphore without
		// waiting for deduplication and fan-out.
		Task.Run(() =>
		{
			var newLogMessages = new List<LogMessage>();

			lock (_lockIncomingStreams)
			{
				var now = DateTime.Now;

				if (_incomingStreams.TryGetValue(channelId, out var stream))
				{
					// Remove any messages we've received before
					foreach (var message in downstreamLogMessages)
					{
						// HashSet.Add returns false for an id already seen on this channel, so
						// repeats from a resend are skipped.
						if (stream.LogMessageIdsReceived.Add(message.id))
						{
							stream.LogMessageIdList.Add(message.id);
							newLogMessages.Add(message);
						}
					}

					// Remove older messages if given limit is reached
					while (stream.LogMessageIdList.Count > MaxNumDownstreamLogMessagesToCache)
					{
						var index = 0;
						
						var id = stream.LogMessageIdList[index];
						
						stream.LogMessageIdList.RemoveAt(index);
						stream.LogMessageIdsReceived.Remove(id);
					}
				}
			}
			
	        foreach (var message in newLogMessages)
	        {
		        // Level 0 is dropped, and levels past the last LogLevelStrings index are clamped,
		        // so 9 becomes 3.
		        if (message.level < 1)
			        continue;

		        if (message.level >= LogLevelStrings.Length)
			        message.level = (byte)(LogLevelStrings.Length - 1);

		        lock (_lockOutgoingStreams)
		        {
			        // The message object itself is renumbered, replacing the downstream id after
			        // deduplication has used it.
			        message.id = _nextLogMessageId++;
			        
			        // Newest messages sit at index 0, and once the count passes 150 the last,
			        // oldest entry is removed.
			        _logMessages.Insert(0, message);
			        if (_logMessages.Count > MaxNumLogMessagesToCache)
				        _logMessages.RemoveAt(_logMessages.Count - 1);
					
			        // Send log messages to connected outgoing streams
			        var route = IPC.Contracts.StatusReceiverRequests.StreamLogMessagesRequest.CreateRoute();
			        // Each message is serialized and sent on its own, to every outgoing stream,
			        // under the lock.
			        var request = new IPC.Contracts.StatusReceiverRequests.StreamLogMessagesRequest();
			        request.logMessages = new List<LogMessage>();
			        request.logMessages.Add(message);
			        var data = IPC.Serializer.Serialize(request);
					
			        foreach (var keyValue in _outgoingStreams)
				        keyValue.Value.Channel.Send(route, data);
		        }
	        }
		});
	}
	
	private void OnLogMessageReceived(string source, DateTimeOffset time, int level, string message)
	{
		// Level 0 is dropped before any work is queued.
		if (level < 1)
			return;
		
		Task.Run(() =>
		{
			if (level >= LogLevelStrings.Length)
				level = LogLevelStrings.Length - 1;

			var logMessage = new LogMessage();
			// Round-trip style timestamp with seven fractional digits and the UTC offset.
			logMessage.time = time.ToString(@"yyyy-MM-ddTHH\:mm\:ss.fffffffzzz");
			logMessage.source = source;
			logMessage.level = (byte)level;
			logMessage.message = message;

	        lock (_lockOutgoingStreams)
	        {
		        logMessage.id = _nextLogMessageId++;
		        
		        _logMessages.Insert(0, logMessage);
		        if (_logMessages.Count > MaxNumLogMessagesToCache)
			        _logMessages.RemoveAt(_logMessages.Count - 1);
				
		        // Send log messages to connected outgoing streams
		        var route = IPC.Contracts.StatusReceiverRequests.StreamLogMessagesRequest.CreateRoute();
		        var request = new IPC.Contracts.StatusReceiverRequests.StreamLogMessagesRequest();
		        request.logMessages = new List<LogMessage>();
		        request.logMessages.Add(logMessage);
		        var data = IPC.Serializer.Serialize(request);
				
		        foreach (var keyValue in _outgoingStreams)
			        keyValue.Value.Channel.Send(route, data);
	        }
		});
	}
	
	public void Start()
	{
		// Clearing the flag and resetting the event lets Start run again after Stop, and the
		// thread is only created if none is running.
		_terminate = false;
		_terminateEvent.Reset();
		
		if (_hasDownstreamStatus && _monitoringThread == null)
		{
			_monitoringThread = new Thread(StartMonitoring);
			_monitoringThread.Start();
		}
		
		_outgoingStatusServer?.Start();
	}

	public void Stop()
	{
		// The flag stops the monitoring loop, and the event wakes it from its current wait or
		// sleep, so Join returns promptly.
		_terminate = true;
		_terminateEvent.Set();

		if (_monitoringThread != null)
		{
			_monitoringThread.Join();
			_monitoringThread = null;
		}
		
		_outgoingStatusServer?.Stop();
	}

	public Task<IPC.Contracts.StatusNode> GetStatusAsync(int id)
	{
		IPC.Contracts.StatusNode retNode = null;
		
		// Only id 0 returns anything: the whole tree from the root, even though the root's own Id
		// is 1. Any other id yields a completed task holding null.
		if (id == 0)
			retNode = StatusNodeConverter.ToContract(_rootNode);
		
		return Task.FromResult(retNode);
	}
	
	private void StartMonitoring()
	{
		// Give downstream providers some time to start
		for (var i = 0; i < 10; i++)
		{
			if (_terminate)
				return;
		
			_terminateEvent.WaitOne(1000);
		}

		if (_terminate)
			return;
		
		_logger.LogInfo("Status monitoring started");
		
		while (!_terminate)
		{
			// Wakes on an options change, connect or stop, or every 15 s, and pushes current options
			// to every connected downstream provider.
			WaitHandle.WaitAny(new WaitHandle[] { _streamingOptionsChangeEvent, _terminateEvent }, 15000);
			// The reset comes right after the wait, so a signal raised while options are being
			// sent stays set and wakes the next pass at once.
			_streamingOptionsChangeEvent.Reset();

			try
			{
                if (_hasDownstreamStatus)
                {
	                // Read once so every provider in this pass gets the same value.
	                var newOptions = _streamingOptions;
                    
                    lock (_lockIncomingStreams)
                    {
                        foreach (var keyValue in _incomingStreams)
                        {
                            var stream = keyValue.Value;
                            if (stream.IsConnected)
                            {
                                // Not awaited; the call is started and the loop moves on, and its
                                // errors are logged as the catch below logs its own.
                                stream.Service.SetStreamingOptions(newOptions).ContinueWith(t => _logger.LogError("Status streaming failed, status and log information may not be available: {0}", t.Exception.GetBaseException().Message), TaskContinuationOptions.OnlyOnFaulted);
                            }
                        }
                    }
                }
			}
			catch (Exception e)
			{
				_logger.LogError("Status streaming failed, status and log information may not be available: {0}", e.Message);
				_logger.LogDebug($"{e.ToString()}");
			}
		}
	}

	/// <summary>
	/// Sends the whole cache once per outgoing stream, on the first call after it connects.
	/// IsInitialised is set before sending, so a failed send, which is swallowed below, is not
	/// retried.
	/// </summary>
	private void SendLogMessagesIfRequired(IChannel stream)
	{
		lock(_lockOutgoingStreams)
		{
            try
            {
				if (_outgoingStreams.TryGetValue(stream.ChannelId, out var outgoingStream))
				{
					if(!outgoingStream.IsInitialised)
					{
						outgoingStream.IsInitialised = true;
						
						// If new outgoing stream, send all status log messages
						if (_logMessages.Count > 0)
						{
							var route = IPC.Contracts.StatusReceiverRequests.StreamLogMessagesRequest.CreateRoute();
							// The cache list itself goes into the request, and it is serialized
							// while the lock still blocks changes to it.
							var request = new IPC.Contracts.StatusReceiverRequests.StreamLogMessagesRequest() { logMessages = _logMessages };
							var requestData = IPC.Serializer.Serialize(request);

							stream.Send(route, requestData);
						}
					}
				}
            }
            catch
            {
	            // Disconnected, ignore
            }
		}
	}
	
	// Requests received from external
    public Task<StreamingOptions> SetStreamingOptionsAsync(IChannel stream, StreamingOptions options)
    {
	    // Only a change from the global _streamingOptions does work: it records the options on the
	    // caller's outgoing stream, sends that stream's backlog, stores the new value and wakes
	    // the monitoring thread. Any value other than Logs throws inside the lock and leaves
	    // _streamingOptions unchanged, and the exception reaches DispatchToTarget's caller.
	    if (_streamingOptions != options)
	    {
		    lock(_lockOutgoingStreams)
		    {
				if (_outgoingStreams.TryGetValue(stream.ChannelId, out var outgoingStream))
				{
					outgoingStream.Options = options;
				}
			    
			    if (options == StreamingOptions.Logs)
			    {
				    SendLogMessagesIfRequired(stream);
			    }
			    else
			    {
				    throw new Exception($"Unexpected streaming options: {options.ToString()}");
			    }
		    }
		    
		    _streamingOptions = options;
		    _streamingOptionsChangeEvent.Set();
	    }
	    else
	    {
		    // Unchanged options still give a first-time client its backlog.
		    SendLogMessagesIfRequired(stream);
	    }

	    return Task.FromResult(options);
    }

    /// <summary>
    /// Answers a set-options request on the same route with the options now in effect. The warning
    /// is logged at most once per incoming stream, until Reset clears the flag. When the options
    /// changed, SetStreamingOptionsAsync sends the backlog before the response; otherwise the
    /// response goes first and the backlog follows it.
    /// </summary>
    private async Task ProcessSetStreamingOptionsRequestAsync(IChannel stream, RpcRoute route, StreamingOptions options, bool sendInitialData)
    {
        var requestedStreamingOptions = options;
        var optionsHaveChanged = requestedStreamingOptions != _streamingOptions;
        if (optionsHaveChanged)
        {
            lock (_lockIncomingStreams)
            {
                if (_incomingStreams.TryGetValue(stream.ChannelId, out var incomingStream))
                {
                    var sayWarning = !incomingStream.WarnedAboutMissingStreamingOptions;
                    incomingStream.WarnedAboutMissingStreamingOptions = true;

                    if (sayWarning)
                        _logger.LogWarning("Not all status streaming options are supported, some status information may be incomplete for {0}", incomingStream.Provider.Name);
                }
            }

            requestedStreamingOptions = await SetStreamingOptionsAsync(stream, options);
        }

        var responseProtocol =
            new IPC.Contracts.StatusProviderRequests.SetStreamingOptionsResponse()
            {
                options = requestedStreamingOptions
            };

        var responseData = IPC.Serializer.Serialize(responseProtocol);
        stream.Send(route, responseData);
        
        if(!optionsHaveChanged)
            SendLogMessagesIfRequired(stream);
    }
    
    // TargetDispatcher
    public async Task DispatchToTarget(IChannel stream, RpcRoute route, byte[]? payload)
	{
		try
		{
			// One dispatch runs at a time per service instance, and requests from the server and
			// from every downstream client share this semaphore.
			await _semLock.WaitAsync();
			
			// Target 7 operation 2 carries log messages from downstream; target 6 operation 2 sets
			// streaming options, and its other operations (the status tree) go through the status
			// provider dispatch.
			if (route.TargetId == IPC.Contracts.Common.TargetIdStatusReceiver)
			{
				if (route.OperationId == IPC.Contracts.Common.StatusReceiverOpIdStreamLogMessages)
				{
					var request = IPC.Serializer.Deserialize<IPC.Contracts.StatusReceiverRequests.StreamLogMessagesRequest>(payload);

					// A request without a list is ignored.
					if (request.logMessages != null)
						OnDownstreamLogMessagesReceived(stream.ChannelId, request.logMessages);
				}
				else
					throw new Exception($"Invalid operation ID {route.OperationId}");
			}
			else if(route.TargetId == IPC.Contracts.Common.TargetIdStatusProvider)
			{
				if (route.OperationId == IPC.Contracts.Common.StatusProviderOpIdSetStreamingOptions)
				{
					var request = IPC.Serializer.Deserialize<SetStreamingOptionsRequest>(payload);
					await ProcessSetStreamingOptionsRequestAsync(stream, route, request.options, false);
				}
				else
					await new StatusProviderDispatch(this).DispatchToOperation(stream, route, payload);
			}
			else
				throw new Exception($"Invalid target ID {route.TargetId}");
		}
		finally
		{
			_semLock.Release();
		}
	}
    
    public Task OnChannelConnected(IChannel channel)
    {
	    lock (_lockOutgoingStreams)
	    {
		    // A repeat connect for the same channel id keeps the existing record and its
		    // IsInitialised state.
		    if (!_outgoingStreams.TryGetValue(channel.ChannelId, out var stream))
		    {
			    stream = new OutgoingStatusStream(channel);
			    _outgoingStreams.Add(channel.ChannelId, stream);
		    }
	    }
	    
	    return Task.CompletedTask;
    }

    public Task OnChannelDisconnected(IChannel channel)
    {
	    lock (_lockOutgoingStreams)
	    {    
		    // Removing the record means a client reconnecting on the same id is treated as new and
		    // receives the backlog again.
		    _outgoingStreams.Remove(channel.ChannelId);
	    }
	    
	    return Task.CompletedTask;
    }

    // IStatusReceiver
    public void ReceiveStatusNodes(List<IPC.Contracts.StatusNode> statusNodes)
    {
	    // The IStatusReceiver members all throw NotSupportedException.
	    throw new NotSupportedException();
    }

    public void ReceiveLogMessages(List<LogMessage> messages)
    {
        throw new NotSupportedException();
    }

    public void ReceiveStatusNode(IPC.Contracts.StatusNode statusNode)
    {
	    throw new NotSupportedException();
    }

    public void ReceiveLogMessage(LogMessage message)
    {
        throw new NotSupportedException();
    }

    public void OnStatusProviderConnected(IChannel channel)
    {
        lock (_lockIncomingStreams)
        {
            if (_incomingStreams.TryGetValue(channel.ChannelId, out var stream))
            {
                stream.IsConnected = true;
                // Wakes the monitoring thread so the new connection gets the current options
                // without waiting out the 15 s timeout.
                _streamingOptionsChangeEvent.Set();
            }
        }
    }

    public void OnStatusProviderDisconnected(IChannel channel)
    {
        lock (_lockIncomingStreams)
        {
            if (_incomingStreams.TryGetValue(channel.ChannelId, out var stream))
            {
                stream.IsConnected = false;
                // Reset clears the id history, so messages replayed after a reconnect are accepted
                // and forwarded again.
                stream.Reset();
            }
        }
    }

}
