/*
 * Serves named-pipe clients on five threads, each looping: create a pipe instance, wait for one
 * client, read a length-prefixed route and hand the stream to the target dispatcher, then
 * disconnect and start again. A thread serves its client to completion before accepting another,
 * so at most five are served at once. Run blocks until all threads end, while RunAsync starts them
 * in the background and StopAsync joins them. A shared flag and cancellation token end waiting
 * threads at once and busy threads after their current client.
 */
using System;
using System.Collections.Concurrent;
using System.IO.Pipes;
using System.Net.Sockets;
using System.Threading;
using Alrenex.Talvivex.Common.IPC.Contracts;
using ProtoBuf;


namespace Alrenex.Talvivex.Common.IPC.Server
{
    public class ServerPipe
    {
        private Thread[] _serverThreads;
        /// <summary>
        /// Thread count and also the pipe's maximum instance count, so every thread can hold its
        /// own instance of the same pipe name.
        /// </summary>
        private const int MaxNumClients = 5;
        private bool _terminate;
        /// <summary>
        /// Cancelled once on stop and never recreated, so any later wait on it throws straight
        /// away.
        /// </summary>
        private CancellationTokenSource _stopping = new CancellationTokenSource();
        ITargetDispatch _targetDispatch;
        string _pipeName;

        Thread[] _asyncServers = new Thread[MaxNumClients];

        public ServerPipe(string pipeName, ITargetDispatch targetDispatch)
        {  
            _pipeName = pipeName;
            _targetDispatch = targetDispatch;

            _serverThreads = new Thread[MaxNumClients];
           
        }


        /// <summary>
        /// Static thread entry that receives the instance as the thread parameter.
        /// </summary>
        private static void EnterPipeServerThread(Object param)
        {
            ServerPipe thisInstance = (ServerPipe)param;
            thisInstance.Start();
        }


        private void Start()
        {
            while(_terminate == false)
            {
                Console.WriteLine("Starting Server " + _pipeName);
                try
                {
                    using (NamedPipeServerStream stream = new NamedPipeServerStream(_pipeName, PipeDirection.InOut, MaxNumClients))
                    {
                        Console.WriteLine("Waiting for connection....");
                        // Blocks this thread on the async wait; cancelling the token ends it with
                        // OperationCanceledException, which the filter below swallows only once
                        // _terminate is set.
                        stream.WaitForConnectionAsync(_stopping.Token).GetAwaiter().GetResult();
                        Console.WriteLine("Connected");

                        // The route comes first on the stream with a Base128 varint length prefix;
                        // the dispatcher then gets the same stream for the rest of the exchange.
                        RpcRoute route = ProtoBuf.Serializer.DeserializeWithLengthPrefix<RpcRoute>(stream, PrefixStyle.Base128);
                        _targetDispatch.DispatchToTarget(route, stream);
                        stream.Disconnect();
                    }
                }
                catch (OperationCanceledException) when (_terminate)
                {
                }
                catch(Exception e)
                {
                    // Any other failure is printed and the loop goes on to a new pipe instance.
                    Console.ForegroundColor = ConsoleColor.Red;
                    Console.WriteLine(e.ToString());
                    Console.ResetColor();
                }
            }
        }

        /// <summary>
        /// Sets the flag and cancels the waits, so a thread blocked waiting for a connection
        /// stops without a client; a thread serving a client stops after it.
        /// </summary>
        public void Stop()
        {
            _terminate = true;
            _stopping.Cancel();
        }

        public void Run()
        {
            int numCompleted = 0;
            Thread[] servers = new Thread[MaxNumClients];
            Console.WriteLine("Waiting for client connect...\n");
            for (int i = 0; i < MaxNumClients; i++)
            {
                servers[i] = new Thread(EnterPipeServerThread);
                servers[i].Start(this);
            }
            Thread.Sleep(500);
            // Polls each thread with a 250 ms join so threads are reported as they end, in any
            // order; finished slots are nulled so each is counted once.
            while (numCompleted < MaxNumClients)
            {
                for (int i = 0; i < MaxNumClients; i++)
                {
                    if (servers[i] != null)
                    {
                        if (servers[i].Join(250))
                        {
                            Console.WriteLine("Server thread[{0}] finished.", servers[i].ManagedThreadId);
                            servers[i] = null;
                            numCompleted++;
                        }
                    }
                }
            }
            Console.WriteLine("\nServer threads exhausted, exiting.");
        }

        /// <summary>
        /// Start this object's server loop in an async thread.
        /// </summary>
        public void RunAsync()
        {
            // asynchronous mode
            Console.WriteLine("Run Async...\n");
            for (int i=0; i < MaxNumClients;i++)
            {
                if (_asyncServers[i] == null) // don't start it twice.
                {
                    _asyncServers[i] = new Thread(EnterPipeServerThread);
                    _asyncServers[i].Start(this);
                }
            }
        }

        /// <summary>
        /// Stop servers started with RunAsync().
        /// </summary>
        public void StopAsync()
        {
            _terminate = true;
            _stopping.Cancel();

            // wait for servers to finish, and then exit.  
            Console.WriteLine("Stop Async...\n");
            for (int i = 0; i < MaxNumClients; i++)
            {
                if (_asyncServers[i] != null)
                {
                    // Join has no timeout, so StopAsync waits for any client being served to
                    // finish.
                    _asyncServers[i].Join();
                }
            }
        }
    }
}
