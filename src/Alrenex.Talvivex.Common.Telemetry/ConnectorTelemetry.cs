/*
 * Sets up OpenTelemetry tracing and logging for one connector module, with settings stored in a
 * JSON file under the module's data folder. The constructor reads that file, builds the factory
 * and then creates the main logger, which depends on the factory's settings. Every logger made
 * through AddLogger is recorded by name. ApplySettings writes new settings to the file and has the
 * factory reread them. The factory then raises OnSettingsUpdated, and the handler reconfigures
 * each recorded logger in place. Dispose only detaches that handler.
 */
using Alrenex.Talvivex.Common.Interfaces;
using Alrenex.Talvivex.Common.Logging;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace Alrenex.Talvivex.Common.Telemetry
{
    public class ConnectorTelemetry : IConnectorTelemetry
    {
        private string _dataFolder;
        private string _moduleName;
        private string _moduleShortName;
        private string _connectorServiceName;
        private string _connectorLoggerName;
        private string _connectorLogFolder;
        private bool _logToConsole;
        /// <summary>
        /// Used only by the string-based ApplySettings overload, which attaches it to the settings
        /// it builds.
        /// </summary>
        private ISecureStore _secureStore;

        private string _otelServiceName;
        private string _otelActivitySourceName;
        private string _otelBaseServiceInstanceId;

        /// <summary>
        /// The path ApplySettings writes and Factory.Reinitialize rereads, so both sides always use
        /// the same file.
        /// </summary>
        string _coreSettingsFilename;

        /// <summary>
        /// Remembers how each logger was created so it can be rebuilt with the same console, folder
        /// and callback after a settings change.
        /// </summary>
        private class LoggerRef
        {
            public ILogger _logger;
            public bool _logToConsole;
            public string _logFolderName;
            public LoggerCallback _loggerCallback;

            public LoggerRef(ILogger logger, bool logToConsole, string logFolderName, LoggerCallback loggerCallback)
            {
                _logger = logger;
                _logToConsole = logToConsole;
                _logFolderName = logFolderName;
                _loggerCallback = loggerCallback;
            }
        }

        /// <summary>
        /// Keyed by logger name. AddLogger uses Add, so a second logger with the same name throws
        /// ArgumentException and is not recorded.
        /// </summary>
        private System.Collections.Generic.Dictionary<string, LoggerRef> _loggers;

        private ILogger _mainLogger;

        private LoggerCallback _mainLoggerCallback;


        public ConnectorTelemetry(string dataFolder, string moduleName, string moduleShortName,
            string connectorServiceName, string connectorLoggerName, string connectorLogFolder, bool logToConsole, ISecureStore secureStore)
        {
            _dataFolder = dataFolder;
            _moduleName = moduleName;
            _moduleShortName = moduleShortName;
            _connectorServiceName = connectorServiceName;
            _connectorLoggerName = connectorLoggerName;
            _connectorLogFolder = connectorLogFolder;
            _logToConsole = logToConsole;
            _secureStore = secureStore;
            _loggers = new Dictionary<string, LoggerRef>();

            // Example: dataFolder "D" and moduleName "M" give D/modules/M.
            string basePath = Path.Combine(dataFolder, "modules", moduleName);

            // The id file and the core settings file both live under
            // dataFolder/modules/moduleName.
            _otelBaseServiceInstanceId = OtelSettings.GetOrCreateServiceBaseId(basePath);
            _coreSettingsFilename = Path.Combine(basePath, "otel-core.config");
            OtelSettings settings = OtelSettings.ReadFromFile(_coreSettingsFilename, secureStore);

            // Example: short name "X" gives "Dataristix.for.X". The activity source shares this
            // name, and the factory registers its tracer for that source name.
            _otelServiceName = $"Dataristix.for.{_moduleShortName}";
            _otelActivitySourceName = _otelServiceName;
            Factory = settings.CreateOtelFactory(_otelServiceName, _otelBaseServiceInstanceId, _otelActivitySourceName);
            _mainLoggerCallback = new LoggerCallback();
            // The main logger is created after Factory is set because AddLogger reads
            // Factory.Settings.
            _mainLogger = AddLogger(_connectorLoggerName, _logToConsole, _connectorLogFolder, _mainLoggerCallback);

            // Subscribed after the main logger exists so a settings update can log failures
            // through it.
            Factory.OnSettingsUpdated += Factory_OnSettingsUpdated;
        }

        /// <summary>
        /// Set once in the constructor; the same factory instance is reinitialized on later
        /// settings changes rather than replaced.
        /// </summary>
        public IOtelFactory Factory { get; private set; }

        public ILogger MainLogger { get { return _mainLogger; } }

        /// <summary>
        /// Returns the callback passed to the main logger, so callers can share that same object.
        /// </summary>
        public LoggerCallback MainLoggerCallback { get { return _mainLoggerCallback; } }

        public string ToDecryptedStringOrNull(string encryptedText)
        {
            // Returns null when Factory or its Settings is null, as well as when the settings
            // return null for null input or failed decryption.
            return Factory?.Settings?.ToDecryptedStringOrNull(encryptedText);
        }

        public string ToEncryptedStringOrNull(string plainText)
        {
            return Factory?.Settings?.ToEncryptedStringOrNull(plainText);
        }

        public Activity StartActivity(string name, ActivityKind activityKind)
        {
            // Returns null while tracing is off or after the factory failed to build its tracer.
            return Factory?.StartActivity(name, activityKind);
        }

        public Activity StartActivity(string name, string traceParentId, string traceState, ActivityKind activityKind)
        {
            return Factory?.StartActivity(name, traceParentId, traceState, activityKind);
        }

        /// <summary>
        /// Settings are read once here, so the logger's starting configuration matches them. Later
        /// changes reach it only through the recorded LoggerRef and the settings-updated handler.
        /// </summary>
        public ILogger AddLogger(string loggerName, bool logToConsole, string logFolderName, LoggerCallback loggerCallback)
        {
            ILogger logger = null;
            IOtelSettings settings = Factory.Settings;
            if (settings.IsLoggingEnabled)
            {
                // Any protocol other than HttpProtobuf falls back to Grpc for the logger exporter.
                LoggerOtelExportProtocolType exportProtocol = LoggerOtelExportProtocolType.Grpc;
                if (settings.ExportProtocol == OtelExportProtocolType.HttpProtobuf)
                    exportProtocol = LoggerOtelExportProtocolType.HttpProtobuf;

                LoggerFactory factory = new LoggerFactory();
                // The dictionary holds raw header values; with no usable credentials it is empty,
                // so the logger exports without authentication headers.
                logger = factory.CreateLogger(loggerName, logToConsole, logFolderName, settings.EndpointUrl.ToString(), exportProtocol, settings.GetAuthenticationHeadersAsDictionary(),
                    Factory.ServiceName, Factory.ServiceInstanceId, loggerCallback);
            }
            else
            {
                LoggerFactory factory = new LoggerFactory();
                // With logging off, the logger gets no endpoint or headers and writes only to
                // console and folder output.
                logger = factory.CreateLogger(loggerName, logToConsole, logFolderName, loggerCallback);
            }

            // Record reference for runtime updates
            _loggers.Add(loggerName, new LoggerRef(logger, logToConsole, logFolderName, loggerCallback));
            return logger;
        }

        public void GetLogger(string loggerName, out ILogger logger, out LoggerCallback loggerCallback)
        {
            // The indexer throws KeyNotFoundException for a name that was never added through
            // AddLogger.
            LoggerRef loggerRef = _loggers[loggerName];
            logger = loggerRef._logger;
            loggerCallback = loggerRef._loggerCallback;
        }

        /// <summary>
        /// True means the file was written and Reinitialize returned without throwing. WriteToFile
        /// also normalizes the passed settings object in place, for example raising an interval of
        /// 500 to 1000.
        /// </summary>
        public bool ApplySettings(OtelSettings settings)
        {
            try
            {
                // The file is written first and then read back, so the running factory always
                // matches what is stored on disk.
                if (!OtelSettings.WriteToFile(_coreSettingsFilename, settings))
                {
                    _mainLogger.LogError("Failed to update telemetry settings file: {0}", _coreSettingsFilename);
                    return false;
                }

                // Uses the store carried by the settings argument, not _secureStore, to decrypt
                // credentials read back from the file.
                Factory.Reinitialize(_coreSettingsFilename, settings.SecureStore);
                return true;
            }
            catch (Exception ex)
            {
                _mainLogger.LogError("Failed to apply telemetry settings. {0}", ex.Message);
            }

            return false;
        }

        /// <summary>
        /// Builds OtelSettings from raw values and passes them to the overload above, so the same
        /// write-then-reread path applies.
        /// </summary>
        public bool ApplySettings(string serviceInstanceNameSuffix, bool isTracingEnabled, bool isMeteringEnabled, bool isLoggingEnabled, Uri endpointUrl, string exportProtocol,
            int metricsExportIntervalMilliseconds, string authenticationScheme, string username, string password, string apiKeyHeaderName, string apiKey)
        {
            try
            {
                // Credentials are encrypted with the current settings' store before being placed
                // into new settings.
                string usernameEnc = ToEncryptedStringOrNull(username);
                string passwordEnc = ToEncryptedStringOrNull(password);
                string apiKeyEnc = ToEncryptedStringOrNull(apiKey);
                // An unknown scheme or protocol name throws here and is reported as invalid
                // settings.
                OtelAuthenticationSchemeType authenticationSchemeType = (OtelAuthenticationSchemeType)Enum.Parse(typeof(OtelAuthenticationSchemeType), authenticationScheme);
                // Enum.Parse is case-sensitive here and also accepts numeric strings; null or
                // unmatched names throw and end in the catch below.
                OtelExportProtocolType otelExportProtocol = (OtelExportProtocolType)Enum.Parse(typeof(OtelExportProtocolType), exportProtocol);

                // The constructor validates the values, so an interval of 0 becomes 1000 and an
                // empty header name becomes "X-API-KEY".
                OtelSettings settings = new OtelSettings(serviceInstanceNameSuffix, isTracingEnabled, isMeteringEnabled, isLoggingEnabled, endpointUrl, otelExportProtocol,
                    metricsExportIntervalMilliseconds, authenticationSchemeType, usernameEnc, passwordEnc, apiKeyHeaderName, apiKeyEnc, _secureStore);

                return ApplySettings(settings);
            }
            catch
            {
                _mainLogger?.LogError("Received invalid telemetry settings. Settings not applied.");
            }
            return false;
        }

        private void Factory_OnSettingsUpdated(object sender, EventArgs e)
        {
            try
            {
                // Read once before the loop so every logger is reconfigured from the same settings
                // snapshot.
                IOtelSettings settings = Factory.Settings;
                // Covers the main logger too, since the constructor added it through AddLogger.
                foreach (var kvp in _loggers)
                {
                    string loggerName = kvp.Key;
                    LoggerRef loggerRef = kvp.Value;
                    ILogger logger = loggerRef._logger;
                    if (settings.IsLoggingEnabled)
                    {
                        LoggerOtelExportProtocolType exportProtocol = LoggerOtelExportProtocolType.Grpc;
                        // Same protocol mapping as in AddLogger; both must stay in step, or
                        // loggers would export differently after a settings change.
                        if (settings.ExportProtocol == OtelExportProtocolType.HttpProtobuf)
                            exportProtocol = LoggerOtelExportProtocolType.HttpProtobuf;

                        // Existing logger instances are reinitialized in place so holders of the
                        // references keep working.
                        logger.Reinitialize(loggerName, loggerRef._logToConsole, loggerRef._logFolderName, settings.EndpointUrl.ToString(), exportProtocol, settings.GetAuthenticationHeadersAsDictionary(),
                            Factory.ServiceName, Factory.ServiceInstanceId, loggerRef._loggerCallback);
                    }
                    else
                    {
                        // With logging off, export parameters are passed as null so the logger
                        // writes only locally.
                        logger.Reinitialize(loggerName, loggerRef._logToConsole, loggerRef._logFolderName, null, null, null,
                            null, null, loggerRef._loggerCallback);
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception stops the loop, so loggers after the failing one keep their
                // previous configuration.
                _mainLogger.LogError("Connector logger telemetry settings update failed. {0}", ex.Message);
            }
        }

        public void Dispose()
        {
            // Only unsubscribes; the factory and loggers stay alive and are not disposed here.
            Factory.OnSettingsUpdated -= Factory_OnSettingsUpdated;
        }
    }
}
