/*
 * Terminal status values with explicit numbers, so reordering the names does not change the
 * integers sent.
 */
namespace Alrenex.Talvivex.Common.IPC.Contracts
{
    public enum DataTerminalStatusType
    {
        Running = 0,
        Starting = 1,
        Interrupted = 2,
        Stopped = 3,
        Aborted = 4
    }
}
