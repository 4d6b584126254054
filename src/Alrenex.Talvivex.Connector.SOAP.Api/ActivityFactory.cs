/*
 * Bridges the IPC module's activity requests to the connector telemetry. Client activities start
 * without a parent, while server activities continue the caller's trace from the given parent id
 * and trace state. A null telemetry yields null activities.
 */
using System.Diagnostics;
using Alrenex.Talvivex.Common.IPC.Server;
using Alrenex.Talvivex.Common.Telemetry;

namespace Alrenex.Talvivex.Connector.SOAP.Api;

/// <summary>
/// Adapts <see cref="IConnectorTelemetry"/> to the <see cref="IActivityFactory"/> expected by the IPC module.
/// </summary>
internal class ActivityFactory : IActivityFactory
{
    private IConnectorTelemetry? _telemetry;

    public ActivityFactory(IConnectorTelemetry telemetry)
    {
        _telemetry = telemetry;
    }

    public Activity? StartClientActivity(string name) =>
        _telemetry?.StartActivity(name, ActivityKind.Client);

    /// <summary>
    /// The incoming trace parent and state link this server-side activity to the remote caller's
    /// trace.
    /// </summary>
    public Activity? StartServerActivity(string name, string traceParentId, string traceStateString) =>
        _telemetry?.StartActivity(name, traceParentId, traceStateString, ActivityKind.Server);
}
