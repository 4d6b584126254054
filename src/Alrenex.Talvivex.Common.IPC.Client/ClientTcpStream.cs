using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Alrenex.Talvivex.Common.Interfaces;
using Alrenex.Talvivex.Common.IPC.Contracts;

namespace Alrenex.Talvivex.Common.IPC.Client
{
    /// <summary>RPC channel used by the service client to connect to the server and send requests and receive responses.</summary>
    public class ClientTcpStream :  DuplexTcpConnection
    {
        public const int DefaultReceiveTimeout = 15000;
        public const int DefaultConnectTimeoutMillisecs = 15000;

        private IPAddress _serverIp;
        private Guid _serverInstanceId;
        private int _connectTimeoutMs;
        private int _receiveTimeoutMs;
        private IServiceEndpoints _serviceEndpoints;
        private ILogger _logger;
        private uint _channelId;

        private volatile bool _shouldReconnect;
        private int _serverPort;
        private bool _shouldReconnectRequested;
        private bool _hasDisconnected;
        private ITargetDispatchConcurrent? _targetDispatch;

        /// <summary>Constructs the ClientTcpStream instance.</summary>
        /// <param name="channelId">Unique identifier of this RPC channel.</param>
        /// <param name="name">Diplay name of this RPC channel. For logging only.</param>
        /// <param name="serverInstanceId">Unique instance ID of the RPC server that the client should try to connect with.</param>
        /// <param name="targetDispatch">Target dispatch instance. This object will receive calls from this instance.</param>
        /// <param name="serviceEndpoints">Contains service endpoints information.</param>
        /// <param name="logger">Log target.</param>
        /// <param name="receiveTimeoutMs">Timeout in milliseconds while reading the TCP socket. Defaults to 15000 ms.</param>
        /// <param name="connectTimeoutMs">Connect timeout in milliseconds. Defaults to 15000 ms. This timeout applies to establishing the connection and reader thread following a disconnect.</param>
        /// <param name="shouldReconnect">Whether to automatically connect and reconnect to the RPC server.</param>
        public ClientTcpStream(uint channelId, string name, Guid serverInstanceId, ITargetDispatchConcurrent? targetDispatch, IServiceEndpoints serviceEndpoints, ILogger logger, int receiveTimeoutMs = DefaultReceiveTimeout, int connectTimeoutMs = DefaultConnectTimeoutMillisecs, bool shouldReconnect = true) : base(name, logger)
        {
            _channelId = channelId;
            _serverInstanceId = serverInstanceId;
            _serviceEndpoints = serviceEndpoints;
            _logger = logger;
            _serverIp = IPAddress.Parse("127.0.0.1");
            _receiveTimeoutMs = receiveTimeoutMs;
            _connectTimeoutMs = connectTimeoutMs;
            _targetDispatch = targetDispatch;
            _shouldReconnectRequested = shouldReconnect;
        }

        /// <summary>Sets the IP address used to connect to the RPC server.</summary>
        public void SetServerIpAddress(IPAddress ipAddress)
        {
            _serverIp = ipAddress;
        }

        public override void Start()
        {
            _shouldReconnect = true;
            ConnectAsync();
        }

        /// <summary>
        /// Polls every 5 s until the endpoints report a non-zero port. The connect timeout only
        /// ends the wait when reconnect was not requested; with reconnect requested this loops
        /// until Stop.
        /// </summary>
        private void WaitForServerPort()
        {
            int totalWaitMs = 0;
            ReadServerPort();
            while ( _shouldReconnect && _serverPort == 0 )
            {
                // The check runs before each sleep, so with a 15000 ms timeout the wait stops
                // after four polls (0, 5000, 10000, 15000 ms of waiting).
                if ( totalWaitMs >= _connectTimeoutMs && !_shouldReconnectRequested )
                {
                    // Hit configured connect timeout
                    Stop();
                    return;
                }
                Thread.Sleep(5000);
                totalWaitMs += 5000;
                ReadServerPort();
            }
        }

        /// <summary>Stops the RPC channel.</summary>
        public override void Stop()
        {
            // Clear the flag before stopping the base, so pending connect callbacks and retry
            // tasks see it and give up instead of reconnecting.
            _shouldReconnect = false;
            base.Stop();
            base.ClearClientReferences();
        }

        // Reads the server instance port from the service endpoints.
        private void ReadServerPort()
        {
            _serverPort = _serviceEndpoints.GetPort(_serverInstanceId);
        }

        // Callback from TcpClient.BeginConnect.
        private void ConnectCallback(IAsyncResult ar)
        {
            //
            // NOTE: Don't throw from here!
            //
            if ( !_shouldReconnect )
            {
                // A connect that completes after Stop is not used; its socket is closed.
                ((TcpClient)ar.AsyncState).Close();
                base.ClearClientReferences();
                return;
            }
            try 
            {
                TcpClient client = (TcpClient)ar.AsyncState;
                client.EndConnect(ar);
                // The receive timeout is set on each new client, because every reconnect makes a
                // fresh TcpClient.
                client.ReceiveTimeout = _receiveTimeoutMs;
                base.SetClientReferences(_channelId, client, _targetDispatch, OnChannelDisconnected);
                _logger.LogDebug("Channel {0} established.", Name);

                // The info-level message is logged only on a reconnect, not on the first connect.
                if ( _hasDisconnected )
                {
                    _logger.LogInfo("Channel {0} established.", Name);
                }

                // The base reader starts only after client references are set, and the consumer is
                // told only after that, so OnChannelConnected sees a running channel.
                base.Start();

                if ( _targetDispatch != null )
                {
                    // Notify consumer that the channel has been established.
                    _targetDispatch.OnChannelConnected(this);
                }
            }
            catch ( Exception e )
            {
                // The failed client is closed; a retry makes a fresh one.
                ((TcpClient)ar.AsyncState).Close();
                base.ClearClientReferences();
                // Without requested reconnect, a failed connect ends the channel for good.
                if ( !_shouldReconnectRequested ) _shouldReconnect = false;
                _logger.LogWarning("{0} Connection failed ...", Name);
                _logger.LogDebug("{0}: {1}", Name, e.ToString());

                if ( !_shouldReconnect )
                {
                    return;
                }

                _hasDisconnected = true;

                // Retry the connection after some time.
                _logger.LogWarning("{0} reconnecting ...", Name);

                // Retries wait 10 s after a failed connect, while the disconnect path waits 5 s
                // before retrying.
                Thread.Sleep(10000);
                if ( !_shouldReconnect )
                {
                    // This object has been disposed while inside the Thread.Sleep statement.
                    return;
                }

                // The port is read again because the service may have restarted on another port. A
                // failed lookup keeps the old port, and the retry goes on with it.
                try 
                {
                    ReadServerPort();
                } 
                catch 
                {

                }

                ConnectAsync();
            }
        }

        private void ConnectAsync()
        {
            if ( _shouldReconnect )
            {
                // Waiting for the port sleeps the thread, so it runs off the caller's thread;
                // Start returns at once.
                _ = Task.Run(() =>
                {
                    WaitForServerPort();
                    if ( _shouldReconnect )
                    {

                        TcpClient client = new TcpClient();
                        client.BeginConnect(_serverIp, _serverPort, ConnectCallback, client);
                    }
                    else
                    {
                        base.ClearClientReferences();
                    }
                });
            }
            else
            {
                base.ClearClientReferences();
            }
        }

        /// <summary>
        /// Raised by the base when the connection drops. The consumer is told before any reconnect
        /// is scheduled.
        /// </summary>
        private void OnChannelDisconnected(IChannel channel)
        {
            _hasDisconnected = true;

            if ( !_shouldReconnectRequested ) 
            {
                _shouldReconnect = false;
            }

            if ( _shouldReconnect )
            {
                _logger.LogInfo("Channel {0} disconnected.", Name);
            }

            if ( _targetDispatch != null )
            {
                // Notify consumer that the channel has disconnected.
                _targetDispatch.OnChannelDisconnected(channel);
            }

            // Reconnect runs on a separate task after 5 s so the base's disconnect path is not
            // blocked.
            _ = Task.Run(() =>
            {
                if ( _shouldReconnect )
                {
                    Thread.Sleep(5000);
                    ConnectAsync();
                }
                else
                {
                    base.ClearClientReferences();
                }
            });
        }
    }


}
