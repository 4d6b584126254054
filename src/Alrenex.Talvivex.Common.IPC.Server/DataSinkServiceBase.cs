/*
 * Keeps a registry of data sinks per IPC channel and client, creating each through the subclass's
 * PrepareDataSink and routing incoming values to it. A sink is disposed when its client ends, its
 * channel drops, its keep-alives stop, or the service is disposed. All registry reads and writes
 * go through one lock object, while sink preparation happens outside it. A 30-second timer
 * compares each sink's last keep-alive time with two thresholds, warning after 120 seconds and
 * removing the sink after 1800. Received data is answered with an ack or nack on the client's
 * route unless the sink defers it.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Timers;

using Alrenex.Talvivex.Common.Interfaces;

using Alrenex.Talvivex.Common.IPC.Contracts;
using Alrenex.Talvivex.Common.IPC.Contracts.DataSinkClientRequests;

namespace Alrenex.Talvivex.Common.IPC.Server
{
    /// <summary>
    /// Organises dispatching of calls for multiple data sinks,
    /// leaving the implementing class to provide the IDataSinkSpecialization implementation
    /// which performs the mapping operations.
    /// </summary>
    public abstract class DataSinkServiceBase : IDataSink, IDisposable
    {
        protected ILogger _logger;

        /// <summary>
        /// Thresholds in seconds since the last keep-alive: past 120 the sink is logged as
        /// unhealthy once, and past 1800 it is removed.
        /// </summary>
        private const int KeepAliveWarningTimeoutSecs = 120;
        private const int KeepAliveExpiredTimeoutSecs = 1800;

        /// <summary>
        /// Outcome of PrepareDataSink; BeginReceive treats a null instance or a null
        /// PreparationResult as failure and stores DataSink only otherwise.
        /// </summary>
        public class PreparedDataSink
        {
            public IDataSinkSpecialization DataSink;
            public BeginReceiveResult PreparationResult;
        }

        /// <summary>
        /// Per-client registry entry; LastKeepAliveUtc starts at creation, so a new sink gets the
        /// full grace period before its first keep-alive, and KeepAliveWarningIssued makes the
        /// timer log the unhealthy state only once per lapse.
        /// </summary>
        private class DataSinkSpecialization
        {
            public DataSinkSpecialization(IDataSinkSpecialization dataSink, string clientName)
            {
                DataSink = dataSink;
                ClientName = clientName;
                LastKeepAliveUtc = DateTime.UtcNow;
            }

            public IDataSinkSpecialization DataSink;
            public string ClientName;
            public DateTime LastKeepAliveUtc;
            public bool KeepAliveWarningIssued;
        }

        private object _lockDataSinkChannels;
        private Timer _keepAliveTimer;
        /// <summary>
        /// Maps channel ID to client ID to entry and is guarded by _lockDataSinkChannels; a channel
        /// key exists only while it holds at least one client, because entries are added together
        /// with a client and RemoveDataSink drops emptied channels.
        /// </summary>
        private Dictionary<UInt32, Dictionary<uint, DataSinkSpecialization>> _dataSinksByChannelId;
        private bool disposedValue;

        public DataSinkServiceBase(ILogger logger)
        {
            _logger = logger;
            _lockDataSinkChannels = new object();
            _dataSinksByChannelId = new Dictionary<uint, Dictionary<uint, DataSinkSpecialization>>();
            // System.Timers.Timer raises Elapsed on a pool thread every 30000 ms, so the handler
            // takes the lock before touching the registry.
            _keepAliveTimer = new Timer(30000);
            _keepAliveTimer.Elapsed += KeepAliveTimer_Elapsed;
            _keepAliveTimer.Start();
        }

        private void KeepAliveTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Expired entries are only collected during the scan, since removing them from the
            // dictionaries being enumerated would break the foreach.
            List<Tuple<uint, uint>> expiredDataSinks = null;
            lock (_lockDataSinkChannels)
            {
                var utcNow = DateTime.UtcNow;
                foreach (var dataSinkByChannel in _dataSinksByChannelId)
                {
                    foreach (var dataSink in dataSinkByChannel.Value)
                    {
                        var dataSinkValue = dataSink.Value;
                        var secsSinceLastKeepAlive = (utcNow - dataSinkValue.LastKeepAliveUtc).TotalSeconds;
                        if (secsSinceLastKeepAlive > KeepAliveWarningTimeoutSecs)
                        {
                            if (secsSinceLastKeepAlive > KeepAliveExpiredTimeoutSecs)
                            {
                                if (expiredDataSinks == null)
                                    expiredDataSinks = new List<Tuple<uint, uint>>();
                                expiredDataSinks.Add(new Tuple<uint, uint>(dataSinkByChannel.Key, dataSink.Key));
                                _logger.LogWarning(
                                    "Removing stale data sink with ID {0} for {1} (expired after {2} seconds). Tasks may need to be restarted.",
                                    dataSink.Key, dataSink.Value.ClientName, (int)secsSinceLastKeepAlive);
                            }
                            else if (!dataSinkValue.KeepAliveWarningIssued)
                            {
                                dataSinkValue.KeepAliveWarningIssued = true;
                                // Example: 300 seconds since the last keep-alive is past the
                                // warning limit but not expiry, so the message reports (1800 -
                                // 300) / 60 = 25 minutes left.
                                _logger.LogError(
                                    "Health check failed for {1} data sink with ID {0}. Communications between Core and the Connector may be disrupted. Waiting for another {2} minutes before removing the data sink.",
                                    dataSink.Key, dataSink.Value.ClientName, (int)((KeepAliveExpiredTimeoutSecs - secsSinceLastKeepAlive) / 60));
                            }
                        }
                        else
                        {
                            // A sink that was flagged and has since sent a keep-alive within 120
                            // seconds gets its flag cleared and a recovery message, so a later
                            // lapse warns again.
                            if (dataSinkValue.KeepAliveWarningIssued)
                            {
                                dataSinkValue.KeepAliveWarningIssued = false;
                                _logger.LogInfo(
                                    "Health check succeeded for {1} data sink with ID {0}.",
                                    dataSink.Key, dataSink.Value.ClientName);
                            }
                        }
                    }
                }
            }

            // Removal runs on a separate task after the lock is released, so each EndReceive takes
            // the lock itself and the sinks are disposed off the timer thread.
            if (expiredDataSinks != null)
                Task.Run(() =>
                {
                    foreach (var expiredDataSink in expiredDataSinks)
                    {
                        EndReceive(expiredDataSink.Item1, expiredDataSink.Item2);
                    }
                }).ConfigureAwait(false);
        }

        /// <summary>
        /// Supplied by the subclass to build the sink for one client; any exception it throws is
        /// logged by BeginReceive and turned into a null result.
        /// </summary>
        protected abstract Task<PreparedDataSink> PrepareDataSink
            ( uint clientId, string clientName, List<DataTerminalCredentials> credentials, List<DataTopic> dataSinkTopics );

        /// <summary>
        /// Because emptied channels are removed, a non-zero channel count means at least one
        /// registered sink.
        /// </summary>
        public virtual bool HasActiveSessions()
        {
            lock (_lockDataSinkChannels)
            {
                return _dataSinksByChannelId.Count > 0;
            }
        }

        public virtual Task<bool> HasActiveSessionsAsync()
        {
            lock (_lockDataSinkChannels)
            {
                return Task.FromResult(_dataSinksByChannelId.Count > 0);
            }
        }

        /// <summary>
        /// Implementing classes should override this to provide initialization on the client.
        /// </summary>
        public virtual void OnChannelConnected(IChannel channel)
        { }

        /// <summary>
        /// Removes all exporters that were created for a given channel.
        /// </summary>
        /// <param name="channel">The channel that was disconnected.</param>
        public virtual void OnChannelDisconnected(IChannel channel)
        {
            // Every sink of the disconnected channel is disposed while the lock is held, and the
            // whole channel entry is dropped; an unknown channel ID leaves the registry unchanged.
            lock (_lockDataSinkChannels)
            {
                if (_dataSinksByChannelId.TryGetValue(channel.ChannelId, out var dataSinks))
                {
                    foreach (var dataSink in dataSinks)
                    {
                        dataSink.Value.DataSink.Dispose();
                    }
                }
                _dataSinksByChannelId.Remove(channel.ChannelId);
            }
        }

        /// <summary>
        /// Requests that this data sink prepares to receive data, and returns the resolved node IDs
        /// for all data sinks specified.
        /// </summary>
        /// <param name="channelId">The channel ID from the remote data sink.</param>
        /// <param name="clientId">The data sink ID.</param>
        /// <param name="clientName">The name of the data sink as displayed in the Core UI.</param>
        /// <param name="credentials">A list of credentials that may be used to authenticate with the remote
        /// data sink before proceeding. If empty, authentication shouldn't be performed.</param>
        /// <param name="dataSinkTopics">A list of topics to export.</param>
        public async Task<BeginReceiveResult>
        BeginReceive(uint channelId, uint clientId, string clientName,
            List<DataTerminalCredentials> credentials, List<DataTopic> dataSinkTopics)
        {
            BeginReceiveResult result = null;
            // The method returns null rather than throwing for a duplicate client, a preparation
            // exception or an incomplete preparation; this first duplicate check avoids preparing
            // a sink that could not be stored.
            lock (_lockDataSinkChannels)
            {
                if (_dataSinksByChannelId.TryGetValue(channelId, out var dataSinks))
                {
                    if (dataSinks.ContainsKey(clientId))
                    {
                        _logger.LogError("Data sink for {0} already initialized.", clientName);
                        return null;
                    }
                }
            }

            // Preparation is awaited outside the lock because C# does not allow await inside a
            // lock block, which is why the duplicate check is repeated afterwards.
            PreparedDataSink preparation = null;
            try
            {
                preparation = await PrepareDataSink(clientId, clientName, credentials, dataSinkTopics);
            }
            catch (TalvivexException ex)
            {
                _logger.LogError(ex.Message);
                return null;
            }
            catch (Exception ex)
            {
                _logger.LogError("Unexpected error: " + ex.Message);
                _logger.LogDebug(ex.ToString());
                return null;
            }

            if (preparation == null || preparation.PreparationResult == null)
            {
                _logger.LogError("The data sink for {0} failed to intialize.", clientName);
                return null;
            }

            // Store a reference to this data sink.
            lock (_lockDataSinkChannels)
            {
                if (_dataSinksByChannelId.TryGetValue(channelId, out var dataSinks))
                {
                    if (dataSinks.ContainsKey(clientId))
                    {
                        _logger.LogError("Data sink for {0} already initialized.", clientName);
                        // When a concurrent registration wins, the sink prepared by this call is
                        // disposed without being stored.
                        preparation.DataSink.Dispose();
                        return null;
                    }
                }
                else
                {
                    // The first sink registered for a channel creates that channel's inner
                    // dictionary.
                    dataSinks = new Dictionary<uint, DataSinkSpecialization>();
                    _dataSinksByChannelId.Add(channelId, dataSinks);
                }
                dataSinks.Add(clientId, new DataSinkSpecialization(preparation.DataSink, clientName));
                result = preparation.PreparationResult;
                
                // Create keep alive timer if not already created.
                if (_keepAliveTimer == null)
                {
                    _keepAliveTimer = new Timer(30000);
                    _keepAliveTimer.Elapsed += KeepAliveTimer_Elapsed;
                    _keepAliveTimer.Start();
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the registry entry, or null when the channel or client is unknown; the caller
        /// uses the entry after the lock is released.
        /// </summary>
        private DataSinkSpecialization GetDataSink(uint channelId, uint clientId)
        {
            DataSinkSpecialization sink = null;
            lock (_lockDataSinkChannels)
            {
                if (_dataSinksByChannelId.TryGetValue(channelId, out var dataSinks))
                {
                    if (dataSinks.TryGetValue(clientId, out sink))
                        return sink;
                }
            }
            return null;
        }

        /// <summary>
        /// Detaches the entry under the lock and hands back only the sink, so the caller disposes
        /// it without holding the lock; removing a channel's last client also removes the channel
        /// key.
        /// </summary>
        private IDataSinkSpecialization RemoveDataSink(uint channelId, uint clientId)
        {
            lock (_lockDataSinkChannels)
            {
                if (_dataSinksByChannelId.TryGetValue(channelId, out var dataSinks))
                {
                    if (dataSinks.TryGetValue(clientId, out var dataSink))
                    {
                        dataSinks.Remove(clientId);
                        if (dataSinks.Count == 0)
                            _dataSinksByChannelId.Remove(channelId);
                        return dataSink.DataSink;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Completes synchronously; a second request for the same client, such as one racing the
        /// keep-alive expiry, finds nothing and only logs a warning.
        /// </summary>
        public Task EndReceive(uint channelId, uint clientId)
        {
            var dataSink = RemoveDataSink(channelId, clientId);
            if (dataSink != null)
            {
                dataSink.Dispose();
            }
            else
            {
                _logger.LogWarning("Removal request for data sink client ID {0} has failed because the data sink client is already removed.",
                    clientId);
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Refreshes the timestamp of each listed client on that channel; null lists, unknown
        /// channels and unknown client IDs are ignored, and clearing the warning flag is left to
        /// the next timer pass.
        /// </summary>
        public void OnKeepAlive(uint channelId, List<uint> activeClientIds)
        {
            if (activeClientIds == null)
                return;
            lock (_lockDataSinkChannels)
            {
                var utcNow = DateTime.UtcNow;
                if (_dataSinksByChannelId.TryGetValue(channelId, out var dataSinks))
                {
                    foreach (var activeClientId in activeClientIds)
                    {
                        if (dataSinks.TryGetValue(activeClientId, out var clientSink))
                        {
                            clientSink.LastKeepAliveUtc = utcNow;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds the write acknowledgement with returned values and sends it to the client-side
        /// data-sink target on a pool thread; the returned task completes when Send returns.
        /// </summary>
        protected Task SendAckNackWithValues
            (IChannel channel, uint transactionId, int resultCode, List<DataValue> values)
        {
            return Task.Run(() => {
                var request = new DataSinkAckNackWriteWithValuesRequest
                {
                    TransactionId = transactionId,
                    ResultCode = resultCode,
                    Values = values
                };
                byte[] payloadWriteData = Serializer.Serialize(request);
                var route = new RpcRoute();
                route.TargetId = (ushort)RpcTargets.DataSinkClient;
                route.OperationId = (ushort)DataSinkClientOperation.AckNackWriteWithValues;
                channel.Send(route, payloadWriteData);
            });
        }

        /// <summary>
        /// Works like SendAckNackWithValues without values, using the AckNackWrite operation; the
        /// transaction ID lets the client match the result to its write.
        /// </summary>
        protected Task SendAckNack(IChannel channel, uint transactionId, int resultCode)
        {
            return Task.Run(() => {
                var request = new DataSinkAckNackWriteRequest
                {
                    TransactionId = transactionId,
                    ResultCode = resultCode
                };

                byte[] payloadWriteData = Serializer.Serialize(request);

                var route = new RpcRoute();
                route.TargetId = (ushort)RpcTargets.DataSinkClient;
                route.OperationId = (ushort)DataSinkClientOperation.AckNackWrite;
                channel.Send(route, payloadWriteData);
            });
        }

        public async Task OnDataChange(IChannel channel, uint clientId, uint transactionId, DateTime transactionTimestamp, List<DataValue> values)
        {
            // Task.Yield returns control to the caller at once, and the lookup and receive then
            // run as a continuation instead of synchronously on the caller's thread.
            await Task.Yield();
            var dataSink = GetDataSink(channel.ChannelId, clientId);
            if (dataSink != null)
            {
                try
                {
                    var result = await dataSink.DataSink.ReceiveData
                        (channel, clientId, transactionId, transactionTimestamp, values)
                        .ConfigureAwait(false);
                    // A Deferred result sends nothing here, leaving the acknowledgement to the
                    // sink; any other code, success or failure, is sent back as it is.
                    if (result != (int)IDataSinkAckNackResult.Deferred)
                        SendAckNack(channel, transactionId, result);
                }
                catch (TalvivexException)
                {
                    // Known errors send an Error nack without logging, unlike the general catch
                    // below.
                    SendAckNack(channel, transactionId, (int)IDataSinkAckNackResult.Error);
                }
                catch (Exception ex)
                {
                    _logger.LogError("A data sink for {0} has reported an error. {1}", dataSink.ClientName, ex.Message);
                    _logger.LogDebug(ex.ToString());
                    SendAckNack(channel, transactionId, (int)IDataSinkAckNackResult.Error);
                }
            }
            else
            {
                // Values for an unregistered client, for example one already expired by the timer,
                // are nacked as errors so the client still gets a reply.
                _logger.LogWarning("Unexpected data sink values, data sink ID {0} does not exist.",
                    clientId);
                SendAckNack(channel, transactionId, (int)IDataSinkAckNackResult.Error);
            }
        }

        #region IDisposable Support

        protected virtual void Dispose(bool disposing)
        {
            // The flag makes repeated Dispose calls no-ops; with disposing false only the flag is
            // set.
            if( !disposedValue )
            {
                if ( disposing )
                {
                    // The timer is detached first so no new keep-alive pass starts while the sinks
                    // are being torn down.
                    _keepAliveTimer.Stop();
                    _keepAliveTimer.Elapsed -= KeepAliveTimer_Elapsed;
                    _keepAliveTimer.Dispose();

                    Dictionary<uint, Dictionary<uint, DataSinkSpecialization>> tmpDataSinksByChannelId;
                    lock (_lockDataSinkChannels)
                    {
                        // Swapping in an empty dictionary under the lock lets the sinks be
                        // disposed outside it while other calls see an empty registry.
                        tmpDataSinksByChannelId = _dataSinksByChannelId;
                        _dataSinksByChannelId = new Dictionary<uint, Dictionary<uint, DataSinkSpecialization>>();
                    }
                    foreach (var dataSinksOnChannel in tmpDataSinksByChannelId)
                    {
                        foreach (var dataSinkOnChannel in dataSinksOnChannel.Value)
                        {
                            dataSinkOnChannel.Value.DataSink.Dispose();
                        }
                    }
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
        #endregion
    }
}
