/*
 * Builds a named channel for a service id and IP address, passing incoming traffic to the given
 * concurrent target dispatcher.
 */
using System;
using System.Net;
using Alrenex.Talvivex.Common.Interfaces;

namespace Alrenex.Talvivex.Common.IPC.Contracts
{
    public interface IChannelFactory
    {
        /// <summary>
        /// Both timeouts default to 15000 ms, that is 15 seconds; C# compiles default values into
        /// each caller, so callers must be rebuilt before a changed default takes effect.
        /// </summary>
        IChannel CreateChannel(string name, Guid serviceId, IPAddress ipAddress, ITargetDispatchConcurrent targetDispatch, ILogger logger, int receiveTimeoutMs = 15000, int connectTimeoutMs = 15000);
    }
}
