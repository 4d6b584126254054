/*
 * Accepts TCP clients on the loopback interface and serves each on the accept callback's thread:
 * the callback reads a length-prefixed route, hands the network stream to the target dispatcher,
 * then closes the client. Run posts one accept at a time and blocks on a reset event that the
 * callback sets as soon as it runs, so the next accept is posted while earlier clients are still
 * being served.
 */
using System;
using System.Collections.Concurrent;
using System.IO.Pipes;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Alrenex.Talvivex.Common.IPC.Contracts;
using Alrenex.Talvivex.Common.IPC.Contracts.Helpers;
using ProtoBuf;
using Alrenex.Talvivex.Common.Interfaces;

namespace Alrenex.Talvivex.Common.IPC.Server
{
    public class ServerTcp
    {
        /// <summary>
        /// Static, so one event is shared by every ServerTcp in the process.
        /// </summary>
        public static ManualResetEvent allDone = new ManualResetEvent(false);
        string _name;
        int _listenPort;
        TcpListener _server;
        ITargetDispatch _targetDispatch;
        /// <summary>
        /// Only reported in the debug log; raised on accept and lowered in finally, whether or not
        /// the client was served.
        /// </summary>
        int _numConnections;
        ILogger _logger;

        public ServerTcp(string name, int listenPort, ITargetDispatch targetDispatch, ILogger logger)
        {
            _name = name;
            _logger = logger;
            _listenPort = listenPort;
            _targetDispatch = targetDispatch;
            _numConnections = 0;
        }

        public void  Run()
        {
            _server = new TcpListener(IPAddress.Loopback, _listenPort);
            _server.Start();

            // The loop has no exit condition; after Stop, BeginAcceptTcpClient on the stopped
            // listener throws and Run returns through the catch below, which logs it.
            try
            {
                while(true)
                {
                    allDone.Reset();

                    if (DuplexTcpConnection.EnableDebugLog) _logger.LogDebug("{0} waiting for a connection on port {1}... ({2} connections)", _name, _listenPort, _numConnections);
                    _server.BeginAcceptTcpClient(new AsyncCallback(OnClientConnected), _server);
                    allDone.WaitOne();//  Block the current thread until a signal 
                }
            }catch(Exception e)
            {
                _logger.LogError(e.ToString());
            }
        }

        public void Stop()
        {
            _server.Stop();
            allDone.Set(); // let server thread exit...
        }

        /// <summary>
        /// Connect to a client & pass off to the dispatch service on success
        /// </summary>
        /// <param name="result"></param>
        private void OnClientConnected(IAsyncResult result)
        {
            // Set first so Run posts the next accept without waiting for this client's exchange to
            // finish.
            allDone.Set();
            try
            {
               _numConnections++;
                using (var client = ((TcpListener)result.AsyncState).EndAcceptTcpClient(result))
                {
                    using (var stream = client.GetStream())
                    {
                        RpcRoute route = ProtoBuf.Serializer.DeserializeWithLengthPrefix<RpcRoute>(stream, PrefixStyle.Base128);
                        _targetDispatch.DispatchToTarget(route, stream);

                        stream.Close();
                        client.Close();
                    }
                }
            }
            catch (Exception e)
            {
                _logger.LogError(e.ToString());
            }
            finally
            {
                _numConnections--;
            }
        }
    }
}
