/*
 * Bridges the connector's telemetry to the IPC server's activity factory, starting client-side or
 * server-side activities through the telemetry passed to the constructor.
 */
using System.Diagnostics;
using Alrenex.Talvivex.Common.IPC.Server;
using Alrenex.Talvivex.Common.Telemetry;

namespace Alrenex.Talvivex.Connector.CSV.Api;

internal class ActivityFactory : IActivityFactory
{
    private IConnectorTelemetry _telemetry;

    public ActivityFactory(IConnectorTelemetry telemetry)
    {
        _telemetry = telemetry;
    }

    public Activity? StartClientActivity(string name)
    {
        // The null-conditional call returns null instead of throwing when no telemetry was
        // supplied.
        return _telemetry?.StartActivity(name, ActivityKind.Client);
    }
    
    public Activity? StartServerActivity(string name, string traceParentId, string traceStateString)
    {
        // Passing the incoming trace parent and state lets the new server activity join the
        // caller's trace.
        return _telemetry?.StartActivity(name, traceParentId, traceStateString, ActivityKind.Server);            
    }
}
