using ProtoBuf;
using System;

namespace Alrenex.Talvivex.Common.IPC.Contracts.DataTerminalRequests
{
    /// <summary>
    /// Request to apply telemetry settings for a module.
    /// </summary>
    [ProtoContract]
    public class ApplyTelemetrySettingsRequest
    {
        /// <summary>
        /// Gets or sets the service instance name prefix.
        /// </summary>
        [ProtoMember(1)]
        public string ServiceInstanceNamePrefix { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether tracing is enabled.
        /// </summary>
        [ProtoMember(2)]
        public bool IsTracingEnabled { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether metering is enabled.
        /// </summary>
        [ProtoMember(3)]
        public bool IsMeteringEnabled { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether logging is enabled.
        /// </summary>
        [ProtoMember(4)]
        public bool IsLoggingEnabled { get; set; }

        /// <summary>
        /// Gets or sets the endpoint URL for telemetry data.
        /// </summary>
        [ProtoMember(5)]
        public Uri EndpointUrl { get; set; }

        /// <summary>
        /// Gets or sets the protocol for telemetry data transport.
        /// </summary>
        [ProtoMember(6)]
        public string Protocol { get; set; }

        /// <summary>
        /// Gets or sets the metrics export interval in milliseconds.
        /// </summary>
        [ProtoMember(7)]
        public int MetricsExportIntervalMilliseconds { get; set; }

        /// <summary>
        /// Gets or sets the authentication scheme.
        /// </summary>
        [ProtoMember(8)]
        public string AuthenticationScheme { get; set; }

        /// <summary>
        /// Gets or sets the username for basic authentication.
        /// </summary>
        [ProtoMember(9)]
        public string Username { get; set; }

        /// <summary>
        /// Gets or sets the password for basic authentication.
        /// </summary>
        [ProtoMember(10)]
        public string Password { get; set; }

        /// <summary>
        /// Gets or sets the API key header name.
        /// </summary>
        [ProtoMember(11)]
        public string ApiKeyHeaderName { get; set; }

        /// <summary>
        /// Gets or sets the API key.
        /// </summary>
        [ProtoMember(12)]
        public string ApiKey { get; set; }
    }

    /// <summary>
    /// Response for applying telemetry settings.
    /// </summary>
    [ProtoContract]
    public class ApplyTelemetrySettingsResponse
    {
        /// <summary>
        /// Gets or sets a value indicating whether the operation was successful.
        /// </summary>
        [ProtoMember(1)]
        public bool Success { get; set; }
    }
}
