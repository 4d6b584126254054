/*
 * Client side of the data sink: it is told of channel connects and disconnects, sends keep-alives,
 * and answers write transactions with an ack, an ack with values, or a nack, each carrying an int
 * result code.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Alrenex.Talvivex.Common.IPC.Contracts
{
    public interface IDataSinkClient
    {
        void OnChannelConnected(IChannel channel);
        void OnChannelDisconnected(IChannel channel);
        void KeepAlive();
        Task AckWriteTransaction(uint transactionId, int resultCode);
        /// <summary>
        /// Corresponds to DataSinkAckNackWriteWithValuesRequest; the other two answers carry only
        /// an id and a code, like DataSinkAckNackWriteRequest.
        /// </summary>
        Task AckWriteTransactionWithValues(uint transactionId, int resultCode, List<DataValue> returnValues);
        Task NackWriteTransaction(uint transactionId, int resultCode);
    }
}
