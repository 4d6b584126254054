/*
 * Client-side RPC to the data sink: start and stop it, open reception for a client with
 * credentials and topics, push data changes, end reception and send keep-alives.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Alrenex.Talvivex.Common.IPC.Contracts
{
    public interface IDataSinkRpc
    {
        void Start();
        void Stop();
        Task<BeginReceiveResult> BeginReceive(uint clientId, string clientName, List<DataTerminalCredentials> credentials, List<DataTopic> dataSinkTopics);
        /// <summary>
        /// OnDataChange, EndReceive and KeepAlive return void, so only BeginReceive gives the
        /// caller a result to await.
        /// </summary>
        void OnDataChange(uint clientId, uint transactionId, DateTime transactionTimestamp, List<DataValue> values);
        void EndReceive(uint clientId, List<int> topicIds);
        void KeepAlive(List<uint> activeClientIds);
    }
}
