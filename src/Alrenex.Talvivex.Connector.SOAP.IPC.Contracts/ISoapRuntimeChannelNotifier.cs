/*
 * Lets subscribers attach handlers for runtime connect and disconnect notifications. Implementers
 * decide when each one is raised.
 */
using System;

namespace Alrenex.Talvivex.Connector.SOAP.IPC.Contracts
{
    public interface ISoapRuntimeChannelNotifier
    {
        event EventHandler OnRuntimeConnected;
        event EventHandler OnRuntimeDisconnected;
    }
}
