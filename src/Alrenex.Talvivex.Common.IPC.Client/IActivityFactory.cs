/*
 * Creates tracing activities, either new ones or ones continuing a caller's trace.
 */
using System.Diagnostics;

namespace Alrenex.Talvivex.Common.IPC.Client
{
    public interface IActivityFactory
    {
        Activity StartClientActivity(string name);
        Activity StartServerActivity(string name, string traceParentId, string traceStateString);
    }
}
