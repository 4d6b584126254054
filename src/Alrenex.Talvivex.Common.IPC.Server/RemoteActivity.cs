/*
 * Continues a trace from a remote caller: a started Activity is returned only when a parent trace
 * id is given, otherwise null, and the caller owns stopping it.
 */
using System.Diagnostics;

namespace Alrenex.Talvivex.Common.IPC.Server
{
    

    class RemoteActivity
    {
        public static Activity? StartActivity(string? name, string? traceParentId, string? traceState)
        {
            if (traceParentId != null)
            {
                var activity = new Activity(name);
                activity.SetParentId(traceParentId);
                activity.TraceStateString = traceState;
                activity.Start();
                return activity;
            }
            return null;
        }
    }
}
