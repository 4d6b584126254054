/*
 * Task-returning counterpart of IDataPublisher, with the same parameters for setting topic state
 * and sending values.
 */
using System.Threading.Tasks;

namespace Alrenex.Talvivex.Common.IPC.Contracts
{
    public interface IDataPublisherAsync
    {
        Task SetTopicStateAsync(int topicId, DataTerminalStatusType status, string statusMessage);
        Task<bool> SendDataToSubscribersAsync(ValueObject[] values);
    }
}
