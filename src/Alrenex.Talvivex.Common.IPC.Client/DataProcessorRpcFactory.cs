using System;
using System.Net;
using Alrenex.Talvivex.Common.IPC.Contracts;
using Alrenex.Talvivex.Common.Interfaces;

namespace Alrenex.Talvivex.Common.IPC.Client
{
    /// <summary>Factory for creating data processor RPC client instances.</summary>
    public class DataProcessorRpcFactory : IDataProcessorRpcFactory
    {
        private IChannelFactory _channelFactory;

        /// <summary>Creates a new DataProcessorRpcFactory instance.</summary>
        /// <param name="channelFactory">Channel factory used by the created RPC clients.</param>
        public DataProcessorRpcFactory(IChannelFactory channelFactory)
        {
            _channelFactory = channelFactory;
        }

        /// <inheritdoc/>
        public IDataProcessorRpc CreateDataProcessorRpc(string name, Guid serviceId, IPAddress? ipAddress, ILogger logger)
        {
            // Each call makes a new RPC client with its own channel; the client does not connect
            // until its Start is called.
            return new DataProcessorRpc(name, _channelFactory, serviceId, ipAddress, logger);
        }
    }
}
