/*
 * Builds client IPC channels: each call makes a new TCP stream with channel id 0 and automatic
 * reconnect enabled, and points it at the given address when one is passed.
 */
using System;
using System.Net;
using System.Net.Sockets;
using Alrenex.Talvivex.Common.Interfaces;
using Alrenex.Talvivex.Common.IPC.Contracts;

namespace Alrenex.Talvivex.Common.IPC.Client
{
    /// <summary>Factory that creates new IPC channels.</summary>
    public class ClientChannelFactory : IChannelFactory
    {
        private IServiceEndpoints _serviceEndpoints;

        /// <summary>Constructs a new ClientChannelFactory instance.</summary>
        /// <param name="serviceEndpoints">Contains service endpoints information.</param>
        public ClientChannelFactory(IServiceEndpoints serviceEndpoints)
        {
            _serviceEndpoints = serviceEndpoints;
        }

        /// <summary>Creates new IPC channel.</summary>
        public IChannel CreateChannel(string name, Guid serviceId, IPAddress? ipAddress, ITargetDispatchConcurrent? targetDispatch, ILogger logger, int receiveTimeoutMs = ClientTcpStream.DefaultReceiveTimeout, int connectTimeoutMs = ClientTcpStream.DefaultConnectTimeoutMillisecs)
        {
            ClientTcpStream channel = new ClientTcpStream(0, name, serviceId, targetDispatch, _serviceEndpoints, logger, receiveTimeoutMs, connectTimeoutMs, true);
            if ( ipAddress != null )
                channel.SetServerIpAddress(ipAddress);
            return channel;
        }
    }
}
