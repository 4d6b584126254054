/*
 * Implements ILogger with methods that all ignore their arguments, so it can be passed wherever an
 * ILogger is required to discard every message. Reinitialize likewise accepts and drops its
 * settings, and the class holds no state or sinks.
 */
using Alrenex.Talvivex.Common.Interfaces;
using System.Collections.Generic;

namespace Alrenex.Talvivex.Common.Logging
{
    public class NullLogger : ILogger
    {
        public void LogDebug(string message, params object[] list)
        {
        }

        public void LogError(string message, params object[] list)
        {
        }

        public void LogInfo(string message, params object[] list)
        {
        }

        public void LogWarning(string message, params object[] list)
        {
        }

        public void Reinitialize(string name,
            bool logToConsole,
            string filePath,
            string otelEndpoint,
            LoggerOtelExportProtocolType? otelProtocol,
            Dictionary<string, string> otelHeaders,
            string otelServiceName,
            string otelServiceInstanceId,
            ILoggerCallback callback = null)
        {
        }
    }
}
