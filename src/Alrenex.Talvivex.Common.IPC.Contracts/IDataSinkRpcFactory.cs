/*
 * Builds a data-sink RPC client for a named service at an IP address, taking the IDataSinkClient
 * it works with and a logger.
 */
using System;
using System.Net;
using Alrenex.Talvivex.Common.Interfaces;

namespace Alrenex.Talvivex.Common.IPC.Contracts
{
    public interface IDataSinkRpcFactory
    {
        IDataSinkRpc CreateDataSinkRpc(string name, Guid serviceId, IPAddress ipAddress, IDataSinkClient dataSinkClient, ILogger logger);
    }
}
