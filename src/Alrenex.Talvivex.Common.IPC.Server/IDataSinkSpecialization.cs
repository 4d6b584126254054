/*
 * Accepts one client transaction's batch of data values arriving on a channel; implementations are
 * also disposable.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Alrenex.Talvivex.Common.IPC.Contracts;

namespace Alrenex.Talvivex.Common.IPC.Server
{
    public interface IDataSinkSpecialization : IDisposable
    {
        Task<int> ReceiveData(IChannel channel, uint clientId, uint transactionId, DateTime transactionTimestamp, List< DataValue> values);
    }
}
