/*
 * Combines the SOAP test and runtime service contracts and adds callbacks for an IPC channel
 * connecting and disconnecting.
 */
using Alrenex.Talvivex.Connector.SOAP.IPC.Contracts;
using Alrenex.Talvivex.Common.IPC.Contracts;

namespace Alrenex.Talvivex.Connector.SOAP.Runtime
{
    public interface IPlatformService : ISoapTestService, ISoapRuntimeService
    {
        void OnChannelConnected(IChannel channel);
        void OnChannelDisconnected(IChannel channel);
    }
}
