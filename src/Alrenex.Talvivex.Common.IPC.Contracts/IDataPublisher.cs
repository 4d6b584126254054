/*
 * Publisher that sets a topic's status and message text and sends value objects to subscribers,
 * reporting the send result as a bool.
 */
namespace Alrenex.Talvivex.Common.IPC.Contracts
{
    public interface IDataPublisher
    {
        void SetTopicState(int topicId, DataTerminalStatusType status, string statusMessage);
        bool SendDataToSubscribers(ValueObject[] values);
    }
}
