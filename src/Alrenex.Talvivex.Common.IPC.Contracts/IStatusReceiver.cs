/*
 * Receiver for status nodes and log messages, each offered either as a list or one at a time.
 */
using System.Collections.Generic;

namespace Alrenex.Talvivex.Common.IPC.Contracts
{
    public interface IStatusReceiver
    {
        void ReceiveStatusNodes(List<StatusNode> statusNodes);
        void ReceiveLogMessages(List<LogMessage> messages);
        void ReceiveStatusNode(StatusNode statusNode);
        void ReceiveLogMessage(LogMessage message);
    }
}
