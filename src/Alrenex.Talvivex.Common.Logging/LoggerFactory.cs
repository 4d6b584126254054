/*
 * Every call builds a new Logger and configures it at once through Reinitialize, so returned
 * instances share nothing.
 */
using Alrenex.Talvivex.Common.Interfaces;
using System.Collections.Generic;

namespace Alrenex.Talvivex.Common.Logging
{
    public class LoggerFactory : ILoggerFactory
    {
        public ILogger CreateLogger(string name, bool logToConsole, string filePath, ILoggerCallback callback = null)
        {
            var logger = new Logger();
            // Null for every OpenTelemetry setting means no export sink is added, leaving only the
            // console, file and callback sinks that the other arguments select.
            logger.Reinitialize(name, logToConsole, filePath, null, null, null, null, null, callback);
            return logger;
        }

        public ILogger CreateLogger(string name,
            bool logToConsole,
            string filePath,
            string otelEndpoint,
            LoggerOtelExportProtocolType? otelProtocol,
            Dictionary<string, string> otelHeaders,
            string otelServiceName,
            string otelServiceInstanceId,
            ILoggerCallback callback = null)
        {
            var logger = new Logger();
            logger.Reinitialize(name, logToConsole, filePath, otelEndpoint, otelProtocol, otelHeaders, otelServiceName, otelServiceInstanceId, callback);
            return logger;
        }
    }
}
