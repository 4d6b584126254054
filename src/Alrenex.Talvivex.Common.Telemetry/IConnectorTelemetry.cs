/*
 * Describes a disposable telemetry object. It owns an IOtelFactory, takes new OpenTelemetry
 * settings either as an OtelSettings or as separate values, converts secrets to and from their
 * encrypted string form, and starts activities.
 */
using System;
using System.Diagnostics;

namespace Alrenex.Talvivex.Common.Telemetry
{
    public interface IConnectorTelemetry : IDisposable
    {
        IOtelFactory Factory { get; }

        bool ApplySettings(OtelSettings settings);

        /// <summary>
        /// Unlike OtelSettings, the export protocol and the authentication scheme arrive here as
        /// strings.
        /// </summary>
        bool ApplySettings(string serviceInstanceNameSuffix, bool isTracingEnabled, bool isMeteringEnabled, bool isLoggingEnabled, Uri endpointUrl, string exportProtocol,
            int metricsExportIntervalMilliseconds, string authenticationScheme, string username, string password, string apiKeyHeaderName, string apiKey);

        string ToDecryptedStringOrNull(string encryptedText);

        string ToEncryptedStringOrNull(string plainText);

        Activity StartActivity(string name, ActivityKind activityKind);

        Activity StartActivity(string name, string traceParentId, string traceState, ActivityKind activityKind);
    }
}
