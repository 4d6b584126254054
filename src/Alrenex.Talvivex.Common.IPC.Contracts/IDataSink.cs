/*
 * Receiving side of the data sink: it is told of channel connects and disconnects, then handles
 * begin, data change, end and keep-alive calls per client, each tagged with a channel id or
 * channel.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Alrenex.Talvivex.Common.IPC.Contracts
{
    public interface IDataSink
    {
        void OnChannelConnected(IChannel channel);
        void OnChannelDisconnected(IChannel channel);
        Task<BeginReceiveResult> BeginReceive(uint channelId, uint clientId, string clientName, List<DataTerminalCredentials> credentials, List<DataTopic> topics);
        Task OnDataChange(IChannel channel, uint clientId, uint transactionId, DateTime transactionTimestamp, List<DataValue> values);
        Task EndReceive(uint channelId, uint clientId);
        /// <summary>
        /// Matches KeepAliveRequest: one list of client ids that are still active, here with the
        /// channel id added.
        /// </summary>
        void OnKeepAlive(uint channelId, List<uint> activeClientIds);
    }
}
