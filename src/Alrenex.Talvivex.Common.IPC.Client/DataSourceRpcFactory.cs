/*
 * Builds DataSourceRpc instances that all share the one channel factory given at construction;
 * each call returns a new instance from the name, instance id, address, dispatcher and logger it
 * is given.
 */
using Alrenex.Talvivex.Common.IPC.Contracts;
using Alrenex.Talvivex.Common.Interfaces;
using System;
using System.Net;

namespace Alrenex.Talvivex.Common.IPC.Client
{
    public class DataSourceRpcFactory : IDataSourceRpcFactory
    {
        private IChannelFactory _channelFactory;
        public DataSourceRpcFactory(IChannelFactory channelFactory)
        {
            _channelFactory = channelFactory;
        }

        public IDataSourceRpc CreateDataSourceRpc(string name, Guid serviceInstanceId, IPAddress ipAddress, IOperationDispatchConcurrent dataSubscriberDispatch, ILogger logger)
        {
            return new DataSourceRpc(name, _channelFactory, serviceInstanceId, ipAddress, dataSubscriberDispatch, logger);
        }
    }
}
