/*
 * Builds a data-source RPC client for a named service instance at an IP address, passing incoming
 * operations to the given concurrent dispatcher.
 */
using System;
using System.Net;
using Alrenex.Talvivex.Common.Interfaces;

namespace Alrenex.Talvivex.Common.IPC.Contracts
{
    public interface IDataSourceRpcFactory
    {
        IDataSourceRpc CreateDataSourceRpc(string name, Guid serviceInstanceId, IPAddress ipAddress, IOperationDispatchConcurrent dataSubscriberDispatch, ILogger logger);
    }
}
