/*
 * Defines how connectors get OpenTelemetry tracing and metrics: a shared ActivitySource, meter
 * providers per meter name, overloads that start or create activities, name sanitizing, and
 * reloading settings from a file through a secure store. OtelFactory implements it.
 */
using OpenTelemetry.Metrics;
using System;
using System.Diagnostics;
using Alrenex.Talvivex.Common.Interfaces;

namespace Alrenex.Talvivex.Common.Telemetry
{
    public interface IOtelFactory : IDisposable
    {
        // Used to raise the OnSettingsUpdated event when the settings are successfully updated
        event EventHandler OnSettingsUpdated;
        string ServiceName { get; }
        string ServiceNameWithInstanceSuffix { get; }
        string ServiceInstanceId { get; }
        string ActivitySourceName { get; }
        IOtelSettings Settings { get; }

        ActivitySource ActivitySource { get; }

        /// <summary>
        /// sanitizedMeterName returns the name the provider listens to, so a Meter is only
        /// collected if it is created under that same name.
        /// </summary>
        MeterProvider CreateMeterProvider(string meterName, out string sanitizedMeterName);

        Activity StartActivity(string name);

        Activity StartActivity(string name, ActivityLink? link);

        Activity StartActivity(string name, ActivityKind activityKind);
        Activity StartActivity(string name, string traceParentId, string traceState, ActivityKind activityKind);

        /// <summary>
        /// The Create overloads return an activity that has not been started yet.
        /// </summary>
        Activity CreateActivity(string name, ActivityKind activityKind);
        Activity CreateActivity(string name, ActivityKind activityKind, ActivityLink link);
        Activity CreateActivity(string name, ActivityKind activityKind, ActivityLink[] links);

        string SanitizeName(string name);

        void Reinitialize(string filename, ISecureStore secureStore);
    }
}
