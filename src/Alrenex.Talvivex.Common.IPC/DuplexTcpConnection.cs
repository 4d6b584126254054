/*
 * Runs a bidirectional framed protocol over one TCP stream, using a dedicated receive thread and a
 * dedicated send thread. Send and SendAndReceiveAsync only enqueue work. RunSender writes the
 * local-name frame with sequence number 0, then each queued message as a 16-byte header (total
 * length, sequence number, message ref, target id, operation id) followed by the payload.
 * RunReceiver reads frames, enforces consecutive sequence numbers and hands each frame to
 * ProcessRequest. On a client, that completes the matching pending request; on a server, it
 * dispatches to the target. A 10-second timer fails overdue requests and sends a keepalive frame,
 * and any error on any of these paths ends in StopInternal, which must finish before Start can run
 * again.
 */
using Alrenex.Talvivex.Common.Interfaces;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Alrenex.Talvivex.Common.IPC
{
    using Contracts;

    public class DuplexTcpConnection : IChannel
    {
        /// <summary>
        /// Holds a route and payload until the sender thread writes them. A null payload is sent as
        /// a frame with no body.
        /// </summary>
        private class QueuedMessage
        {
            public QueuedMessage(RpcRoute route, byte[] payload)
            {
                Route = route;
                Payload = payload;
            }

            public RpcRoute Route;
            public byte[] Payload;
        }

        /// <summary>
        /// One per SendAndReceiveAsync call. It is kept both in the dictionary, for lookup by ref,
        /// and in the FIFO queue in send order, so the timer scan always meets the oldest request
        /// first.
        /// </summary>
        private class PendingRequest
        {
            public PendingRequest(int messageRef, TaskCompletionSource<byte[]> completionSource)
            {
                MessageRef = messageRef;
                IsCompleted = false;
                UtcCreationTime = DateTime.UtcNow;
                CompletionSource = completionSource;
            }

            public int MessageRef;
            public bool IsCompleted;
            public DateTime UtcCreationTime;
            public TaskCompletionSource<byte[]> CompletionSource;
            public byte[] Result;
        }

        // Used in debug mode only:
        // if set to true then the full connection debug flow will be logged
        // (all messages sent and received), warning: large loads of log messages will be generated
        public static bool EnableDebugLog = false;

        /// <summary>
        /// A frame with target 0 and operation 0 is consumed by RunReceiver as the remote-name
        /// announcement and is never dispatched, so no real route may use this pair.
        /// </summary>
        private const int ReservedTargetIdSetRemoteName = 0;
        private const int ReservedOpIdSetRemoteName = 0;

        /// <summary>
        /// Timeouts are only checked on the 10-second timer. A request created at t=3s is still
        /// under 20000 ms at the t=20s tick and fails at t=30s, so the actual wait ranges from
        /// about 20 to 30 seconds.
        /// </summary>
        private const int DefaultRequestTimeoutMs = 20000;

        public delegate void OnChannelDisconnectedDelegate(IChannel channel);

        /// <summary>
        /// Starts without a socket. _stream stays null until SetClientReferences supplies a
        /// TcpClient, which is the only shown way one is attached.
        /// </summary>
        public DuplexTcpConnection(string name, bool isServer, ILogger logger)
        {
            _isServer = isServer;
            Init(name, 0, null, logger);
        }

        /// <summary>
        /// Always client side, so replies with a non-zero ref complete pending requests instead of
        /// being dispatched.
        /// </summary>
        public DuplexTcpConnection(string name, ILogger logger)
        {
            _isServer = false;
            Init(name, 0, null, logger);
        }

        /// <summary>
        /// _terminate starts true, so Send drops messages and SendAndReceiveAsync waits or returns
        /// null until Start clears it. Both counters start at 0, and the first outgoing ref is 1.
        /// </summary>
        private void Init(string name, uint channelId, TcpClient tcpClient, ILogger logger)
        {
            _name = name;

            _startCompleted = new TaskCompletionSource<bool>();

            _terminate = true;

            _channelId = channelId;
            _client = tcpClient;
            _logger = logger;
            _nextOutgoingMessageRef = 0;
            _nextIncomingMessageSeqNo = 0;

            _pendingRequestsByMessageRef = new Dictionary<int, PendingRequest>();
            _pendingRequestsQueue = new Queue<PendingRequest>();
            _lockPending = new object();

            _sendQueue = new ConcurrentQueue<QueuedMessage>();
            _sendQueueEvent = new AutoResetEvent(false);

            if (tcpClient != null)
            {
                _stream = tcpClient.GetStream();
            }

            InitClientInfoOnConnect();
        }

        /// <summary>
        /// Builds the log text only when a remote endpoint is known; otherwise the previous text,
        /// or null at first, is kept.
        /// </summary>
        private void InitClientInfoOnConnect()
        {
            if (_client != null && _client.Client != null && _client.Client.RemoteEndPoint != null)
            {
                _clientEndpointInfo = _client.Client.RemoteEndPoint.ToString();

                if (_isServer)
                {
                    _clientInfo = "connection accepted " + _clientEndpointInfo;
                }
                else
                {
                    _clientInfo = "connected to " + _clientEndpointInfo;
                }
            }
        }

        public string Name
        {
            get
            {
                return _name;
            }
        }

        // called by the server after accepting a client connection
        public void SetClientReferences(uint channelId, TcpClient tcpClient, ITargetDispatchConcurrent targetDispatch, OnChannelDisconnectedDelegate onClientDisconnected)
        {
            // Must run before Start, because the receiver thread reads _stream directly.
            // TcpClient.GetStream throws if the client is not connected.
            _channelId = channelId;
            _client = tcpClient;
            _stream = tcpClient.GetStream();
            InitClientInfoOnConnect();
            _targetDispatch = targetDispatch;
            _onChannelDisconnected = onClientDisconnected;
        }

        /// <summary>
        /// Once the stream is null, frame writes are silently skipped. A receiver still running
        /// fails to build its BinaryReader and stops the channel. Because the callback is cleared
        /// too, that later stop notifies no one.
        /// </summary>
        public void ClearClientReferences()
        {
            _client = null;
            _stream = null;
            _targetDispatch = null;
            _onChannelDisconnected = null;
        }

        /// <summary>
        /// Takes effect at the next timer tick; there is no range check. Zero or a negative value
        /// makes every uncompleted request overdue at that tick.
        /// </summary>
        public void SetRequestTimeoutMs(int requestTimeoutMs)
        {
            _requestTimeoutMs = requestTimeoutMs;
        }

        public ITargetDispatchConcurrent GetTargetDispatch()
        {
            return _targetDispatch;
        }

        /// <summary>
        /// One-way: no pending entry is created, so no reply is awaited, and the route's MessageRef
        /// is written as given. While stopped, the message is dropped without an error.
        /// </summary>
        public void Send(RpcRoute route, byte[] payload)
        {
            if (_terminate)
            {
                return;
            }

            _sendQueue.Enqueue(new QueuedMessage(route, payload));
            _sendQueueEvent.Set();
        }

        /// <summary>
        /// Resolves to the reply payload. It resolves to null if the channel is still not started
        /// after a 5-second grace period, or if the request times out. A stop while waiting cancels
        /// the task, so the await throws a cancellation exception.
        /// </summary>
        public async Task<byte[]> SendAndReceiveAsync(ushort targetId, ushort operationId, byte[] payload)
        {
            if (_terminate)
            {
                // Wait a bit in case we need to connect first.
                await Task.WhenAny(_startCompleted.Task, Task.Delay(5000));

                if (_terminate)
                {
                    return null;
                }
            }

            var route = new RpcRoute();
            route.TargetId = targetId;
            route.OperationId = operationId;
            // Interlocked.Increment wraps from int.MaxValue to int.MinValue, so refs can be
            // negative. After 2^32 calls the counter returns to 0, and the second increment turns
            // that into 1.
            route.MessageRef = Interlocked.Increment(ref _nextOutgoingMessageRef);

            // Make sure the message reference number is never 0. 0 is reserved for one way messages.
            if (route.MessageRef == 0)
            {
                route.MessageRef = Interlocked.Increment(ref _nextOutgoingMessageRef);
            }

            var completionSource = new TaskCompletionSource<byte[]>();

            // The entry is registered before the message is queued, so even an immediate reply
            // finds it. If a still-pending entry has the same ref after wrap-around, Add throws
            // and nothing is sent.
            lock (_lockPending)
            {
                var pendingRequest = new PendingRequest(route.MessageRef, completionSource);
                _pendingRequestsByMessageRef.Add(route.MessageRef, pendingRequest);
                _pendingRequestsQueue.Enqueue(pendingRequest);
            }

            _sendQueue.Enqueue(new QueuedMessage(route, payload));
            _sendQueueEvent.Set();

            return await completionSource.Task;
        }

        /// <summary>
        /// Throws unless the previous stop has finished; _terminated starts true, so the first call
        /// is allowed. The flags are cleared before the threads start because both loops exit at
        /// once while _terminate is true. Threads are created only when null, and StopInternal
        /// nulls them.
        /// </summary>
        public virtual void Start()
        {
            if (EnableDebugLog)
            {
                _logger.LogDebug("Start {0}, {1}", _name, _clientInfo);
            }

            lock (_stopLock)
            {
                if (!_terminated)
                {
                    throw new InvalidOperationException("Can't re-start a connection while the previous connection is not terminated");
                }

                _terminated = false;
                _stopping = false;
                _terminate = false;
            }

            if (_receiveThread == null)
            {
                _receiveThread = new Thread(RunReceiver);
                _receiveThread.Start();
            }

            if (_sendThread == null)
            {
                _sendThread = new Thread(RunSender);
                _sendThread.Start();
            }

            if (_timeoutTimer != null)
            {
                _timeoutTimer.Dispose();
            }

            // The first check runs 10 seconds after start and then every 10 seconds. A timer left
            // from an earlier run is disposed first.
            _timeoutTimer = new Timer(OnCheckTimeouts);
            _timeoutTimer.Change(10 * 1000, 10 * 1000);

            // Releases any SendAndReceiveAsync call waiting in its grace period. SetResult throws
            // if called twice, which is why StopInternal installs a fresh source.
            _startCompleted.SetResult(true);
        }

        public virtual void Stop()
        {
            StopInternal();
        }

        /// <summary>
        /// The receiver, sender, timer and external callers can all reach this method, but
        /// _stopping lets only the first one through until the next Start. Closing the client
        /// unblocks the receiver's pending read, so the join can finish. A thread never joins
        /// itself, and the sender is woken by the event so it sees _terminate.
        /// </summary>
        private void StopInternal()
        {
            lock (_stopLock)
            {
                if (_stopping)
                {
                    return;
                }

                _stopping = true;
            }

            if (_timeoutTimer != null)
            {
                _timeoutTimer.Dispose();
                _timeoutTimer = null;
            }

            _terminate = true;

            if (_client != null)
            {
                _client.Close();
            }

            if (_receiveThread != null)
            {
                if (Thread.CurrentThread != _receiveThread && _receiveThread.ThreadState != ThreadState.Unstarted)
                {
                    _receiveThread.Join();
                }

                _receiveThread = null;
            }

            if (_sendThread != null)
            {
                if (Thread.CurrentThread != _sendThread)
                {
                    _sendQueueEvent.Set();

                    if (_sendThread.ThreadState != ThreadState.Unstarted)
                    {
                        _sendThread.Join();
                    }
                }

                _sendThread = null;
            }

            // The next connection's first frame is the name frame with sequence number 0, and the
            // receiver must expect it again.
            _nextIncomingMessageSeqNo = 0;

            if (_onChannelDisconnected != null)
            {
                _onChannelDisconnected(this);
            }

            // Pending callers get a canceled task instead of waiting for a timeout that will no
            // longer be checked.
            lock (_lockPending)
            {
                foreach (var pending in _pendingRequestsQueue)
                {
                    pending.CompletionSource.TrySetCanceled();
                }

                _pendingRequestsQueue.Clear();
                _pendingRequestsByMessageRef.Clear();
            }

            lock (_stopLock)
            {
                _terminated = true;
            }

            // A new source makes callers of SendAndReceiveAsync wait for the next Start instead of
            // seeing the old completed one.
            _startCompleted = new TaskCompletionSource<bool>();
        }

        public uint ChannelId
        {
            get
            {
                return _channelId;
            }
        }

        private void Disconnect()
        {
            StopInternal();
        }

        /// <summary>
        /// Every receive, send, dispatch or timeout failure ends here and stops the whole channel,
        /// not just the one message.
        /// </summary>
        private void HandleMessageException()
        {
            Disconnect();
        }

        /// <summary>
        /// On a client, a non-zero ref is a reply and completes its pending request; a reply whose
        /// entry was already removed is ignored. All other frames go to the target dispatcher when
        /// one is set and are dropped otherwise.
        /// </summary>
        private async Task ProcessRequest(ushort targetId, ushort operationId, int messageRef, byte[] payload)
        {
            if (!_isServer && messageRef != 0)
            {
                // Client side

                lock (_lockPending)
                {
                    PendingRequest pendingRequest;
                    if (_pendingRequestsByMessageRef.TryGetValue(messageRef, out pendingRequest))
                    {
                        pendingRequest.IsCompleted = true;
                        pendingRequest.Result = payload;
                        pendingRequest.CompletionSource.SetResult(payload);

                        // Note: pendingRequest will be removed once it's timed out.
                        // Even though it's been completed already, it will not be removed until the timeout.
                        // Otherwise we would have to search the dictionary if we need to remove it, which would
                        // not be great for high volume messages. And since we don't limit the amount of
                        // outstanding requests we would have to use a growing dictionary so it would never
                        // shrink.

                        if (_pendingRequestsQueue.Count > 0 && _pendingRequestsQueue.Peek().MessageRef == messageRef)
                        {
                            _pendingRequestsByMessageRef.Remove(messageRef);
                            _pendingRequestsQueue.Dequeue();
                        }
                    }
                }
            }
            else
            {
                if (_targetDispatch != null)
                {
                    // Server side (or message from the server (not supported yet)).
                    var route = new RpcRoute();
                    route.TargetId = targetId;
                    route.OperationId = operationId;
                    route.MessageRef = messageRef;

                    try
                    {
                        // Runs concurrently with further receiving, because RunReceiver does not
                        // await this task. A dispatch failure logs the inner exception's message
                        // when there is one, then stops the connection.
                        await _targetDispatch.DispatchToTarget(this, route, payload);
                    }
                    catch (Exception e)
                    {
                        if (e.InnerException != null)
                        {
                            _logger.LogError(e.InnerException.Message);
                        }
                        else
                        {
                            _logger.LogError(e.Message);
                        }

                        if (EnableDebugLog)
                        {
                            _logger.LogDebug(e.ToString());
                        }

                        HandleMessageException();
                    }
                }
            }
        }

        /// <summary>
        /// Blocks on the stream for each frame and only exits once _terminate is set. Any read
        /// error, including the one caused by StopInternal closing the socket, lands in the catch
        /// block.
        /// </summary>
        private void RunReceiver()
        {
            while (!_terminate)
            {
                try
                {
                    if (EnableDebugLog)
                    {
                        _logger.LogDebug("{0} client {1} waiting for data", _name, _channelId);
                    }

                    // leaveOpen is true, so disposing the per-frame reader does not close the
                    // network stream. The encoding plays no part in the integer reads.
                    using (var reader = new BinaryReader(_stream, Encoding.ASCII, true))
                    {
                        var totalLength = reader.ReadInt32();
                        var messageSeqNo = reader.ReadUInt32();
                        var messageRef = reader.ReadInt32();
                        var targetId = reader.ReadUInt16();
                        var operationId = reader.ReadUInt16();

                        // totalLength counts the 16 header bytes. A name frame for "abc" carries 4
                        // payload bytes (a length byte plus 3 UTF-8 bytes), so totalLength is 20.
                        // A value of 16 or less yields a null payload and the frame is still
                        // processed.
                        var payloadLength = totalLength - 16;
                        byte[] payload = null;

                        if (payloadLength > 0)
                        {
                            payload = ReadPayload(reader, payloadLength);
                        }

                        // The check runs after the payload is consumed. A mismatch throws and
                        // stops the channel. The peer's name frame must arrive as 0, then its data
                        // frames as 1, 2 and so on.
                        if (messageSeqNo != _nextIncomingMessageSeqNo)
                        {
                            throw new Exception("Invalid message sequence number received: " + messageSeqNo);
                        }

                        // Both sides count in uint, so the sequence numbers wrap at 2^32
                        // consistently.
                        _nextIncomingMessageSeqNo++;

                        // The payload is a BinaryWriter string: a 7-bit length prefix followed by
                        // UTF-8 bytes. The name is only used in log messages.
                        if (targetId == ReservedTargetIdSetRemoteName && operationId == ReservedOpIdSetRemoteName)
                        {
                            if (payloadLength > 0)
                            {
                                using (var msi = new MemoryStream(payload))
                                using (var nameReader = new BinaryReader(msi, System.Text.Encoding.UTF8))
                                {
                                    _remoteName = nameReader.ReadString();

                                    if (_isServer)
                                    {
                                        if (EnableDebugLog)
                                        {
                                            _logger.LogDebug("Connection established: {0} -> {1}", _name, _remoteName);
                                        }
                                    }
                                    else
                                    {
                                        _logger.LogDebug("Connection established: {0} -> {1} ({2})", _name, _remoteName, _clientInfo);
                                    }
                                }
                            }

                            continue;
                        }

                        if (EnableDebugLog)
                        {
                            _logger.LogDebug("Route received {0} client {5} {1}-{2}-{3}-{4}", _name, targetId, operationId, messageRef, messageSeqNo, _channelId);
                        }

                        // Message processing will be completed async, and requests can be
                        // handled in parallel in case of a requests from client to server.
                        ProcessRequest(targetId, operationId, messageRef, payload).ConfigureAwait(false);
                    }
                }
                catch (Exception e)
                {
                    // Errors caused by a deliberate stop are not logged as a lost connection, and
                    // only the client side warns. The stop always follows either way.
                    if (!_stopping)
                    {
                        if (!_isServer)
                        {
                            _logger.LogWarning("{0}, {1} connection lost.", _name, _remoteName);
                            _logger.LogDebug("{0}, {1} connection lost: {2}", _name, _remoteName, _clientEndpointInfo);
                        }

                        if (EnableDebugLog)
                        {
                            _logger.LogDebug(_name + " " + e.ToString());
                        }
                    }

                    HandleMessageException();
                }
            }
        }

        // Reads the payload in chunks so that memory grows with the data actually received.
        private static byte[] ReadPayload(BinaryReader reader, int length)
        {
            using (var ms = new MemoryStream())
            {
                // For a declared length of 200000, the buffer is 81920 bytes and the reads ask for
                // at most 81920, 81920 and 38160 bytes. A read may return fewer, and the loop
                // simply asks again for the rest.
                var buffer = new byte[Math.Min(length, 81920)];
                var remaining = length;

                while (remaining > 0)
                {
                    var read = reader.Read(buffer, 0, Math.Min(buffer.Length, remaining));
                    // The stream ended early: the frame is incomplete, and the connection is lost.
                    if (read == 0)
                    {
                        throw new EndOfStreamException();
                    }

                    ms.Write(buffer, 0, read);
                    remaining -= read;
                }

                return ms.ToArray();
            }
        }

        /// <summary>
        /// Timer callbacks can overlap, so a tick that finds a scan already running returns at
        /// once. The scan removes completed entries from the head and stops at the first one not
        /// yet due, using one timestamp for the whole pass. The first overdue request is completed
        /// with null and then deliberately throws, which stops the whole channel and cancels every
        /// other pending request. A tick that gets through the scan also queues a payload-less
        /// keepalive frame.
        /// </summary>
        private void OnCheckTimeouts(object state)
        {
            if (_checkingTimeouts)
            {
                return;
            }

            _checkingTimeouts = true;
            int pendingRequestCount = 0;

            var utcNow = DateTime.UtcNow;

            try
            {
                var moreToDo = true;

                while (moreToDo && !_terminate)
                {
                    lock (_lockPending)
                    {
                        pendingRequestCount = _pendingRequestsQueue.Count;
                        moreToDo = pendingRequestCount > 0;

                        if (moreToDo)
                        {
                            var pending = _pendingRequestsQueue.Peek();

                            if (pending.IsCompleted || (utcNow - pending.UtcCreationTime).TotalMilliseconds > _requestTimeoutMs)
                            {
                                if (!pending.IsCompleted)
                                {
                                    pending.IsCompleted = true;
                                    pending.CompletionSource.TrySetResult(null);
                                    var msg = string.Format("[{0}]: Request timed out.", _name);
                                    _logger.LogError(msg);
                                    throw new Exception(msg);
                                }
                                else
                                {
                                    _pendingRequestsByMessageRef.Remove(pending.MessageRef);
                                    _pendingRequestsQueue.Dequeue();
                                    pendingRequestCount--;
                                }
                            }
                            else
                            {
                                moreToDo = false;
                            }
                        }
                    }
                }

                // Send nothing to prevent connection timeout by firewalls.
                Send(new RpcRoute(), null);

                if (EnableDebugLog)
                {
                    _logger.LogDebug("{0}, {1} requests pending", _name, pendingRequestCount);
                }
            }
            catch (Exception e)
            {
                _logger.LogError("{0} (send) disconnected", _name);
                _logger.LogDebug(e.ToString());
                HandleMessageException();
            }
            finally
            {
                _checkingTimeouts = false;
            }
        }

        /// <summary>
        /// Writes straight to the stream, bypassing the queue, with sequence number 0 and ref 0. It
        /// runs on the sender thread before its loop, so this frame always precedes every queued
        /// frame.
        /// </summary>
        private void SendLocalName()
        {
            byte[] payload = null;

            using (var memoryStream = new MemoryStream())
            {
                using (var bw = new BinaryWriter(memoryStream, System.Text.Encoding.UTF8))
                {
                    bw.Write(_name);
                }

                payload = memoryStream.ToArray();
            }

            using (var memoryStream = new MemoryStream())
            {
                using (var bw = new BinaryWriter(memoryStream))
                {
                    var payloadLength = payload.Length;

                    var totalLength = 16 + payloadLength;
                    bw.Write(totalLength);
                    bw.Write((uint)0);
                    bw.Write(0);
                    bw.Write((UInt16)ReservedTargetIdSetRemoteName);
                    bw.Write((UInt16)ReservedOpIdSetRemoteName);

                    bw.Write(payload);
                }

                var message = memoryStream.ToArray();

                // A local copy is taken so that a concurrent ClearClientReferences cannot null the
                // stream between the check and the write; the frame is then dropped instead.
                var stream = _stream;

                if (stream != null)
                {
                    stream.Write(message, 0, message.Length);
                }
            }
        }

        /// <summary>
        /// The sequence counter is local, so each new sender thread restarts at 1 after the name
        /// frame, matching the receiver's reset. The 10-second wait makes the loop re-check
        /// _terminate even without any signal. One event signal can cover many enqueued messages,
        /// so the inner loop drains the whole queue.
        /// </summary>
        private void RunSender()
        {
            if (_terminate)
            {
                return;
            }

            try
            {
                SendLocalName();

                uint messageSeqNo = 1;

                while (!_terminate)
                {
                    _sendQueueEvent.WaitOne(10 * 1000);

                    QueuedMessage queuedMessage;

                    while (!_terminate && _sendQueue.TryDequeue(out queuedMessage))
                    {
                        using (var memoryStream = new MemoryStream())
                        {
                            using (var bw = new BinaryWriter(memoryStream))
                            {
                                var payloadLength = queuedMessage.Payload == null ? 0 : queuedMessage.Payload.Length;

                                var totalLength = 16 + payloadLength;
                                bw.Write(totalLength);
                                bw.Write(messageSeqNo);
                                bw.Write(queuedMessage.Route.MessageRef);
                                bw.Write(queuedMessage.Route.TargetId);
                                bw.Write(queuedMessage.Route.OperationId);

                                if (queuedMessage.Payload != null)
                                {
                                    bw.Write(queuedMessage.Payload);
                                }
                            }

                            // Each frame is assembled in memory and written in a single call on
                            // this one thread, so frames never interleave on the wire.
                            var message = memoryStream.ToArray();
                            var stream = _stream;

                            if (stream != null)
                            {
                                stream.Write(message, 0, message.Length);
                            }
                        }

                        if (EnableDebugLog)
                        {
                            _logger.LogDebug("Client {5} sent {4} bytes to route {0}-{1}-{2}-{3}", queuedMessage.Route.TargetId, queuedMessage.Route.OperationId, queuedMessage.Route.MessageRef, messageSeqNo, (queuedMessage.Payload?.Length), _channelId);
                        }

                        messageSeqNo++;
                    }
                }
            }
            catch (Exception e)
            {
                if (!_stopping)
                {
                    _logger.LogWarning("{0}, {1} send connection lost", _name, _remoteName, _clientEndpointInfo);
                    _logger.LogDebug(e.ToString());
                }

                HandleMessageException();
            }
        }

        /// <summary>
        /// Starts true so the first Start is allowed. It is set again only at the very end of
        /// StopInternal.
        /// </summary>
        private volatile bool _terminated = true;

        private object _stopLock = new object();

        private ITargetDispatchConcurrent _targetDispatch;
        private OnChannelDisconnectedDelegate _onChannelDisconnected;

        private string _name;
        private int _requestTimeoutMs = DefaultRequestTimeoutMs;

        private bool _isServer;

        private uint _channelId;
        private TcpClient _client;

        private Thread _receiveThread;
        private Thread _sendThread;

        private Stream _stream;

        /// <summary>
        /// Exit flag for both thread loops and the timeout scan. It is volatile because it is
        /// written and read on different threads.
        /// </summary>
        private volatile bool _terminate;

        /// <summary>
        /// Changed only through Interlocked.Increment, because callers on any thread draw refs from
        /// it.
        /// </summary>
        private int _nextOutgoingMessageRef;
        /// <summary>
        /// Read and advanced only on the receiver thread; StopInternal resets it after that thread
        /// has been joined.
        /// </summary>
        private uint _nextIncomingMessageSeqNo;

        private string _clientInfo;
        private string _clientEndpointInfo;

        private string _remoteName;

        private ILogger _logger;

        /// <summary>
        /// Set first in StopInternal. It makes later stop calls return early and suppresses
        /// connection-lost logging for errors caused by the deliberate close.
        /// </summary>
        private volatile bool _stopping;

        private TaskCompletionSource<bool> _startCompleted;
        private volatile bool _checkingTimeouts;

        private Timer _timeoutTimer;

        private ConcurrentQueue<QueuedMessage> _sendQueue;
        private AutoResetEvent _sendQueueEvent;

        /// <summary>
        /// The dictionary and the queue hold the same PendingRequest objects. Both are changed only
        /// under _lockPending, and removal always takes the entry from both together.
        /// </summary>
        private Dictionary<int, PendingRequest> _pendingRequestsByMessageRef;
        private Queue<PendingRequest> _pendingRequestsQueue;
        private object _lockPending;

        private DateTime _utcLastPendingMsgWarningTime = DateTime.MinValue;
    }
}
