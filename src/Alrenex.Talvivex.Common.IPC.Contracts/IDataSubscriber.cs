/*
 * Callbacks a subscriber receives: channel connects and disconnects, data changes and status
 * changes keyed by subscription id, and keep-alives.
 */
using System;

namespace Alrenex.Talvivex.Common.IPC.Contracts
{
    public interface IDataSubscriber
    {
        void OnChannelConnected(IChannel channel);
        void OnChannelDisconnected(IChannel channel);
        void OnDataChange(Guid subscriptionId, System.Collections.Generic.List<DataValue> values);
        void OnStatusChange(Guid subscriptionId, DataTerminalStatusType status, string statusMessage);
        /// <summary>
        /// Carries one collective status plus a status for each topic, where OnStatusChange carries
        /// a single status.
        /// </summary>
        void OnStatusChangeEx(Guid subscriptionId, DataTerminalStatusType collectiveStatus, System.Collections.Generic.List<TopicStatus> topicStatuses, string statusMessage);
        void OnKeepAlive();
    }
}
