/*
 * Creates loggers in two forms: one writes to the console and a file, the other also exports to an
 * OpenTelemetry endpoint. Both take an optional callback that defaults to null.
 */
using Alrenex.Talvivex.Common.Interfaces;
using System.Collections.Generic;

namespace Alrenex.Talvivex.Common.Logging
{
    /// <summary>
    /// Creates configured loggers.
    /// </summary>
    public interface ILoggerFactory
    {
        ILogger CreateLogger(string name, bool logToConsole, string filePath, ILoggerCallback callback = null);

        ILogger CreateLogger(string name, bool logToConsole, string filePath, string otelEndpoint, LoggerOtelExportProtocolType? otelProtocol,
            Dictionary<string, string> otelHeaders, string otelServiceName, string otelServiceInstanceId, ILoggerCallback callback = null);
    }
}
