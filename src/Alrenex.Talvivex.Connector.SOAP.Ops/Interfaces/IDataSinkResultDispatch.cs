/*
 * Defines one operation that sends a result code and return values for a transaction id over an
 * IChannel.
 */
using Alrenex.Talvivex.Common.IPC.Contracts;
using System.Collections.Generic;

namespace Alrenex.Talvivex.Connector.SOAP.Ops.Interfaces
{
    public interface IDataSinkResultDispatch
    {
        void SendDataSinkResult(IChannel channel, uint transactionId, int resultCode, List<DataValue> returnValues);
    }
}
