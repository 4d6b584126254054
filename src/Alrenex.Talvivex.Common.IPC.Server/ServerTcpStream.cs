/*
 * Listens for TCP clients on a dedicated thread and keeps each as a long-lived duplex connection
 * stored under a channel id. The listen thread binds the listener, registers the bound port as a
 * service endpoint, then repeatedly posts an accept and waits on a reset event that the accept
 * callback sets. The callback assigns an id, wraps the client in a DuplexTcpConnection, tells the
 * dispatcher and starts the connection, whose disconnect callback removes it again. Stop sets a
 * volatile flag, stops the listener and wakes the thread, which then disposes the endpoint and
 * disconnects every stored client.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO.Pipes;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Alrenex.Talvivex.Common.IPC.Contracts;
using Alrenex.Talvivex.Common.IPC.Contracts.Helpers;
using ProtoBuf;
using System.Runtime.CompilerServices;
using Alrenex.Talvivex.Common.Interfaces;

namespace Alrenex.Talvivex.Common.IPC.Server
{
    public class ServerTcpStream
    {
        string _name;
        int _listenPort;
        Guid _serviceId;
        TcpListener _listener;
        ITargetDispatchConcurrent _targetDispatch;
        IPAddress _listenIpAddress;

        /// <summary>
        /// Unique client identifier for tracking
        /// </summary>
        uint _clientCounter;
        Thread _listenThread;
        /// <summary>
        /// Volatile because it is written by Stop and read on the listen thread and in accept
        /// callbacks.
        /// </summary>
        volatile bool _terminateListener;

        /// <summary>
        /// Live connections keyed by channel id; also locked to guard id allocation.
        /// </summary>
        ConcurrentDictionary<uint, DuplexTcpConnection> _clients;

        ILogger _logger;
        IServiceEndpoints _serviceEndpoints;
        IServiceEndpoint _serviceEndpoint;
        /// <summary>
        /// Reset before each accept is posted and set by the accept callback or by Stop, which
        /// wakes the listen loop.
        /// </summary>
        ManualResetEvent _allDoneEvent;

        public ServerTcpStream(IServiceEndpoints serviceEndpoints, Guid serviceId, string name, int listenPort, ITargetDispatchConcurrent targetDispatch, ILogger logger)
        {
            _serviceEndpoints = serviceEndpoints;
            _logger = logger;
            _name = name;
            _listenIpAddress=IPAddress.Loopback;
            _listenPort = listenPort;
            _serviceId= serviceId;
            _targetDispatch = targetDispatch;
            _clientCounter = 0;
            _terminateListener = false;
            _clients = new ConcurrentDictionary<uint, DuplexTcpConnection>();
            _allDoneEvent = new ManualResetEvent(false);
        }

        /// <summary>
        /// Optionally force listening on this interface IP address. Always call before Run.
        /// Allows for more security by restricting the service to listen only on an internal interface.
        /// </summary>
        /// <param name="ipAddress"></param>
        public void SetListenIpAddress(IPAddress ipAddress)
        {
            _listenIpAddress= ipAddress;
        }

        /// <summary>
        /// Convenience function to start this receiving connections and block the current thread
        /// </summary>
        public void Run()
        {
            Start();
            // Returns once Listen ends, whether through Stop or because binding failed.
            if (_listenThread != null) _listenThread.Join();
        }

        /// <summary>
        /// Call this to start listening asynchronously. Use Run for a blocking call.
        /// </summary>
        public void Start()
        {
            // A second Start while a thread exists does nothing; Stop clears the thread so Start
            // can run again.
            if (_listenThread == null)
            {
                _terminateListener = false;
                _listenThread = new Thread(EnterListenThread);
                _listenThread.Start(this);

            }
        }

        public void Stop()
        {
            _terminateListener = true;
            // Stopping the listener completes a pending accept, whose callback returns early
            // because the flag is already set.
            if (_listener != null) _listener.Stop();
            if (_listenThread != null)
            {
                _allDoneEvent.Set();
                _listenThread.Join();
                _listenThread = null;
            }
        }

        public int GetClientCount()
        {
            return _clients.Count;
        }

        private void DisconnectClient(IChannel channel)
        {
            DuplexTcpConnection connection;
            if (_clients.TryRemove(channel.ChannelId, out connection))
            {
                connection.Stop();
            }
            // Runs even when the id was not stored, so the dispatcher is notified in every case.
            OnChannelDisconnected(channel);
        }

        /// <summary>
        /// Separate thread to listen for connections
        /// </summary>
        /// <param name="obj"></param>
        private static void EnterListenThread(Object obj)
        {
            ServerTcpStream thisInstance = (ServerTcpStream)obj;
            thisInstance.Listen();
        }

        private void Listen()
        {
            _listener = new TcpListener(_listenIpAddress, _listenPort);
            bool isStarted = false;
            string startMessage = "";

            // Up to four bind attempts 2.5 s apart; break leaves the loop on success, and on
            // failure the last message is kept for the log.
            for (int i = 0; i < 4; ++i)
            {
                try
                {
                    _listener.Start();
                    isStarted = true;
                }
                catch (Exception e)
                {
                    startMessage = e.Message;
                    Thread.Sleep(2500); // let the other process try to release the port
                    continue; 
                }
                break;
            }

            // If binding never succeeds the thread ends after logging, with no endpoint created.
            if (!isStarted)
            {
                _logger.LogError("Service {0} on port {1} is unavailable. Configure a different port or restart the service. {2}", _name, _listenPort, startMessage);
                return; // abort service
            }

            // Read back from the bound socket, so a listen port of 0 registers the port the system
            // actually chose.
            int actualListenPort = ((IPEndPoint)_listener.LocalEndpoint).Port;

            string createMessage = "";
            // Endpoint creation gets up to eight attempts 2.5 s apart; after that the thread
            // throws with the last error message.
            for (int i = 0; i < 8; ++i)
            {
                try
                {
                    _serviceEndpoint = _serviceEndpoints.CreateServiceEndpoint(_name, _serviceId, actualListenPort, _logger);
                }
                catch (Exception e)
                {
                    createMessage = e.Message;
                    _serviceEndpoint = null;
                    Thread.Sleep(2500); 
                    continue;
                }
                break;
            }

            if(_serviceEndpoint == null) 
            {
                throw new Exception(string.Format("Service {0} on port {1} is unavailable. Several attempts to allocate the service endpoint have failed; another service process may already be running. {2}", _name, _listenPort, createMessage));
            }

            // Accept client connections and service forever:
            while (!_terminateListener)
            {
                try
                {
                    _allDoneEvent.Reset();
                    // Checked on each pass: if the bound port differs from the registered one, the
                    // old endpoint is disposed and a new one created for the new port.
                    int newPort= ((IPEndPoint)_listener.LocalEndpoint).Port;
                    if (newPort != actualListenPort)
                    {
                        _logger.LogWarning("{0}, port change for service from {1} to {2}", _name, actualListenPort, newPort);
                        _serviceEndpoint.Dispose();
                        _serviceEndpoint = _serviceEndpoints.CreateServiceEndpoint(_name, _serviceId, newPort, _logger);
                        actualListenPort = newPort;
                    }
                    if (DuplexTcpConnection.EnableDebugLog) _logger.LogDebug("{0} waiting for a connection on port {1}... ({2} connections)", _name, newPort, _clients.Count);
                    _listener.BeginAcceptTcpClient(new AsyncCallback(OnChannelConnected), _listener);
                    _allDoneEvent.WaitOne();//  Block the current thread until a signal 
                }
                catch (Exception e)
                {
                    _logger.LogError(e.ToString());
                    // Sleeps only while still running, so Stop is not delayed by the retry pause.
                    if (!_terminateListener) Thread.Sleep(5000);// wait for whatever error caused the exception to be resolved before retrying
                }
            }

            _serviceEndpoint.Dispose();

            // Clean up all sockets:
            foreach (KeyValuePair<uint, DuplexTcpConnection> pair in _clients)
            {
                // The flag is set by now, so when DisconnectClient's second removal in
                // OnChannelDisconnected finds nothing, no unknown-client warning is logged.
                DisconnectClient(pair.Value);
            }
        }

        /// <summary>
        /// Connect to a client & pass off to the dispatch service on success
        /// </summary>
        /// <param name="result"></param>
        private void OnChannelConnected(IAsyncResult result)
        {
            // Setting the event first lets the listen loop post the next accept while this client
            // is set up, so callbacks may overlap.
            _allDoneEvent.Set(); // allow the server loop to resume (and abort if its the last connection)
            if (_terminateListener) return;

            try
            {
                TcpListener listener = (TcpListener)result.AsyncState;
                uint channelId;
                // Accept callbacks can overlap, so each takes its id under the lock.
                lock (_clients)
                {
                    _clientCounter++; // handle wrap around..
                    channelId = _clientCounter;
                    // Skips ids still in use and skips 0 if the probe wraps: with the counter at 5
                    // and ids 6 and 7 taken, the probe tries 6, then 7, then settles on 8 and
                    // stores 8 as the counter.
                    while (_clients.ContainsKey(channelId))
                    {
                        channelId++;
                        if(channelId == 0) channelId++;
                    }
                    _clientCounter = channelId;
                }
                TcpClient client = listener.EndAcceptTcpClient(result); // throws to terminate/abort

                var newConnection = new DuplexTcpConnection(_name, true, _logger);
                newConnection.SetClientReferences(channelId, client, _targetDispatch, this.OnChannelDisconnected);

                if (_clients.TryAdd(channelId, newConnection))
                {
                    // The dispatcher learns of the channel before Start, so it is registered
                    // before the connection begins running.
                    _targetDispatch.OnChannelConnected(newConnection);

                    newConnection.Start();
                    
                    if (DuplexTcpConnection.EnableDebugLog) _logger.LogDebug("{0}, client connected on port {1}... ({2} connections)", _name, _listenPort, _clients.Count);
                }
                else
                {
                    // On a failed add the connection is never started; clearing its references
                    // releases the client it was given.
                    _logger.LogWarning("{0}, failed to launch client for port {1}... ({2} connections)", _name, _listenPort, _clients.Count);
                    // dispose referenced items
                    newConnection.ClearClientReferences(); 

                }
            }
            catch (Exception e)
            {
                _logger.LogError(e.ToString());
            }
        }

        private void OnChannelDisconnected(IChannel channel)
        {
            // A missed removal is expected during shutdown, as when DisconnectClient has already
            // removed the entry, so the warning is logged only while running.
            if (!_clients.TryRemove(channel.ChannelId, out DuplexTcpConnection connection))
            {
                if (!_terminateListener)
                {
                    _logger.LogWarning("ServerTcpStream {0}, disconnected unknown client {1}", _name, channel.ChannelId);
                }
            }
            // Dispatcher and cleanup failures are logged rather than thrown back to the caller of
            // this callback.
            try
            {
                if (_targetDispatch != null) _targetDispatch.OnChannelDisconnected(channel);
                if (connection != null) connection.ClearClientReferences();
            }
            catch (Exception e)
            {
                _logger.LogWarning("ServerTcpStream {0}, OnClientDisconnected throws an exception for client {1}: {2}", _name, channel.ChannelId, e.Message);
                _logger.LogDebug(e.ToString());
            }
        }
    }
}
