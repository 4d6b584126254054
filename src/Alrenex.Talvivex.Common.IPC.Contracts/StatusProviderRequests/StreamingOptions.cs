/*
 * Flag set for status streaming: None is 0, Status is 1, Logs is 2, and both together are 3.
 */
using System;

namespace Alrenex.Talvivex.Common.IPC.Contracts.StatusProviderRequests
{
    [Flags]
    public enum StreamingOptions
    {
        None = 0,
        Status = 1 << 0,
        Logs = 1 << 1
    }
}
