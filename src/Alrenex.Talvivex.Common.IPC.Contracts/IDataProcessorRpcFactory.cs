/*
 * Creates a data-processor RPC client for a named service at an IP address, with a logger.
 */
using System;
using System.Net;
using Alrenex.Talvivex.Common.Interfaces;

namespace Alrenex.Talvivex.Common.IPC.Contracts
{
    public interface IDataProcessorRpcFactory
    {
        IDataProcessorRpc CreateDataProcessorRpc(string name, Guid serviceId, IPAddress ipAddress, ILogger logger);
    }
}
