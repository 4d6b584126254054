/*
 * Starts trace activities, client-side by name or server-side from a given trace parent and state.
 */
using System.Diagnostics;

namespace Alrenex.Talvivex.Common.IPC.Server
{
    public interface IActivityFactory
    {
        Activity StartClientActivity(string name);
        Activity StartServerActivity(string name, string traceParentId, string traceStateString);
    }
}
