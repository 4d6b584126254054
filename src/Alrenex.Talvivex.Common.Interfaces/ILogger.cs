/*
 * Defines the logging contract the services share. It has four level methods, each taking a
 * message template and its values, and a Reinitialize that reconfigures an existing logger.
 * Alongside are a callback interface for log messages and the choice of OpenTelemetry export
 * protocol.
 */
using System.Collections.Generic;

namespace Alrenex.Talvivex.Common.Interfaces
{
    /// <summary>
    /// Logger of the services. Messages are Serilog templates followed by their values.
    /// </summary>
    public interface ILogger
    {
        void LogDebug(string message, params object[] list);
        void LogInfo(string message, params object[] list);
        void LogWarning(string message, params object[] list);
        void LogError(string message, params object[] list);

        /// <summary>
        /// Takes the same arguments as the second ILoggerFactory.CreateLogger overload, so a logger
        /// can switch to new console, file or OpenTelemetry settings in place. The protocol may be
        /// null.
        /// </summary>
        void Reinitialize(string name, bool logToConsole, string filePath, string otelEndpoint, LoggerOtelExportProtocolType? otelProtocol,
            Dictionary<string, string> otelHeaders, string otelServiceName, string otelServiceInstanceId, ILoggerCallback callback = null);
    }

    public interface ILoggerCallback
    {
        void OnLogMessage(string source, System.DateTimeOffset time, int level, string message);
    }

    public enum LoggerOtelExportProtocolType
    {
        Grpc,
        HttpProtobuf
    }
}
