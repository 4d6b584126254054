/*
 * Wraps a Serilog logger whose sinks are picked by Reinitialize from a name, a console flag, a
 * file path, optional OpenTelemetry export settings and an optional callback. Reinitialize stores
 * every argument in the _last fields, and IsEqual compares later arguments against them, so a
 * repeated identical call keeps the running logger instead of rebuilding it. Any change disposes
 * the old Serilog logger through Uninitialize and builds a new one. The four Log methods forward
 * to whatever logger is current and do nothing while there is none, so calls before Reinitialize
 * or after Uninitialize are dropped.
 */
using Alrenex.Talvivex.Common.Interfaces;
using Serilog;
using Serilog.Core;
using System;
using System.Collections.Generic;
using System.IO;

namespace Alrenex.Talvivex.Common.Logging
{
    public class Logger : Alrenex.Talvivex.Common.Interfaces.ILogger
    {
        /// <summary>
        /// Null until Reinitialize runs and again after Uninitialize; each Log method guards it
        /// with the null-conditional operator.
        /// </summary>
        private Serilog.Core.Logger _logger;
        /// <summary>
        /// Settings of the last build, read only by IsEqual to decide whether a later Reinitialize
        /// call may return early.
        /// </summary>
        private string _lastName;
        private bool _lastLogToConsole;
        private string _lastFilePath;
        private string _lastOtelEndpoint;
        private LoggerOtelExportProtocolType? _lastOtelProtocol;
        private Dictionary<string, string> _lastOtelHeaders;
        private string _lastOtelServiceName;
        private string _lastOtelServiceInstanceId;
        private ILoggerCallback _lastCallback;

        public Logger()
        {
        }

        public void Reinitialize(
            string name,
            bool logToConsole,
            string filePath,
            string otelEndpoint,
            LoggerOtelExportProtocolType? otelProtocol,
            Dictionary<string, string> otelHeaders,
            string otelServiceName,
            string otelServiceInstanceId,
            ILoggerCallback callback = null)
        {
            // Returning early needs both a live logger and identical settings. After Uninitialize
            // the stored settings still match, but the null logger forces a rebuild. Example: two
            // calls with the same name, flags, header contents and callback instance build only
            // once.
            if (_logger != null && IsEqual(name, logToConsole, filePath, otelEndpoint, otelProtocol, otelHeaders, otelServiceName, otelServiceInstanceId, callback))
                return;

            // The previous Serilog logger is disposed, which flushes and closes its sinks, before
            // the new one is built.
            Uninitialize();

            // The settings are recorded before the build, so the next IsEqual call compares
            // against this configuration.
            _lastName = name;
            _lastLogToConsole = logToConsole;
            _lastFilePath = filePath;
            _lastOtelEndpoint = otelEndpoint;
            _lastOtelProtocol = otelProtocol;
            _lastOtelHeaders = otelHeaders;
            _lastOtelServiceName = otelServiceName;
            _lastOtelServiceInstanceId = otelServiceInstanceId;
            _lastCallback = callback;

            // Grpc applies when the protocol is null and for every value other than HttpProtobuf.
            Serilog.Sinks.OpenTelemetry.OtlpProtocol sinksOtelProtocol = Serilog.Sinks.OpenTelemetry.OtlpProtocol.Grpc;
            if (otelProtocol != null && otelProtocol == LoggerOtelExportProtocolType.HttpProtobuf)
                sinksOtelProtocol = Serilog.Sinks.OpenTelemetry.OtlpProtocol.HttpProtobuf;

            // The name is spliced into the template text, so console lines look like "[timestamp
            // INF name] message", with seven fractional second digits and the UTC offset in the
            // timestamp.
            var outputTemplate = "[{Timestamp:yyyy-MM-ddTHH\\:mm\\:ss.fffffffzzz} {Level:u3} " + name + "] {Message:lj}{NewLine}{Exception}";

            // A null or empty path means no file sink; the branches below differ only in whether
            // the console and OpenTelemetry sinks are added.
            if (string.IsNullOrEmpty(filePath))
            {
                if (logToConsole)
                {
                    if (otelEndpoint == null)
                    {
                        // The callback sink is added in every branch, even when callback is null;
                        // CallbackSink.Emit then returns without doing anything.
                        _logger = new LoggerConfiguration()
                            .WriteTo.Console(outputTemplate: outputTemplate)
                            .WriteTo.CallbackSink(callback, name)
                            .CreateLogger();
                    }
                    else
                    {
                        // The OpenTelemetry sink is added whenever otelEndpoint is not null, an
                        // empty string included; the service name and instance id become resource
                        // attributes on exported records.
                        _logger = new LoggerConfiguration()
                            .WriteTo.Console(outputTemplate: outputTemplate)
                            .WriteTo.CallbackSink(callback, name)
                            .WriteTo.OpenTelemetry(options =>
                            {
                                options.Endpoint = otelEndpoint;
                                options.Protocol = sinksOtelProtocol;
                                options.Headers = otelHeaders;
                                options.ResourceAttributes = new Dictionary<string, object>
                                {
                                    ["service.name"] = otelServiceName,
                                    ["service.instance.id"] = otelServiceInstanceId
                                };
                            })
                            .CreateLogger();
                    }
                }
                else
                {
                    if (otelEndpoint == null)
                    {
                        _logger = new LoggerConfiguration()
                            .WriteTo.CallbackSink(callback, name)
                            .CreateLogger();
                    }
                    else
                    {
                        _logger = new LoggerConfiguration()
                            .WriteTo.CallbackSink(callback, name)
                            .WriteTo.OpenTelemetry(options =>
                            {
                                options.Endpoint = otelEndpoint;
                                options.Protocol = sinksOtelProtocol;
                                options.Headers = otelHeaders;
                                options.ResourceAttributes = new Dictionary<string, object>
                                {
                                    ["service.name"] = otelServiceName,
                                    ["service.instance.id"] = otelServiceInstanceId
                                };
                            })
                            .CreateLogger();
                    }
                }
            }
            else
            {
                // The extension is replaced by "-.txt", and Serilog's daily rolling puts the
                // period stamp after the dash. Example: a bare "app.log" has an empty directory
                // part and becomes "app-.txt" relative to the working directory, while a path with
                // a directory keeps that directory.
                var rollingFileName = Path.Combine(Path.GetDirectoryName(filePath), Path.GetFileNameWithoutExtension(filePath)) + "-.txt";
                // Omits the logger name and brackets the level; only the branch that also writes
                // to the console uses it.
                const string outputTemplateFile = "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}";

                if (logToConsole)
                {
                    if (otelEndpoint == null)
                    {
                        // Files roll daily, at most 31 are kept, and each file is capped at 1024 *
                        // 1024 * 1024 = 1073741824 bytes.
                        _logger = new LoggerConfiguration()
                            .WriteTo.Console(outputTemplate: outputTemplate)
                            .WriteTo.File(
                                rollingFileName,
                                rollingInterval: RollingInterval.Day,
                                retainedFileCountLimit: 31,
                                fileSizeLimitBytes: 1024L * 1024L * 1024L,
                                outputTemplate: outputTemplateFile)
                            .WriteTo.CallbackSink(callback, name)
                            .CreateLogger();
                    }
                    else
                    {
                        _logger = new LoggerConfiguration()
                            .WriteTo.Console(outputTemplate: outputTemplate)
                            .WriteTo.File(
                                rollingFileName,
                                rollingInterval: RollingInterval.Day,
                                retainedFileCountLimit: 31,
                                fileSizeLimitBytes: 1024L * 1024L * 1024L,
                                outputTemplate: outputTemplateFile)
                            .WriteTo.CallbackSink(callback, name)
                            .WriteTo.OpenTelemetry(options =>
                            {
                                options.Endpoint = otelEndpoint;
                                options.Protocol = sinksOtelProtocol;
                                options.Headers = otelHeaders;
                                options.ResourceAttributes = new Dictionary<string, object>
                                {
                                    ["service.name"] = otelServiceName,
                                    ["service.instance.id"] = otelServiceInstanceId
                                };
                            })
                            .CreateLogger();
                    }
                }
                else
                {
                    if (otelEndpoint == null)
                    {
                        // Without the console sink, the file uses the console-style template that
                        // carries the name rather than outputTemplateFile.
                        _logger = new LoggerConfiguration()
                            .WriteTo.File(
                                rollingFileName,
                                rollingInterval: RollingInterval.Day,
                                retainedFileCountLimit: 31,
                                fileSizeLimitBytes: 1024L * 1024L * 1024L,
                                outputTemplate: outputTemplate)
                            .WriteTo.CallbackSink(callback, name)
                            .CreateLogger();
                    }
                    else
                    {
                        _logger = new LoggerConfiguration()
                            .WriteTo.File(
                                rollingFileName,
                                rollingInterval: RollingInterval.Day,
                                retainedFileCountLimit: 31,
                                fileSizeLimitBytes: 1024L * 1024L * 1024L,
                                outputTemplate: outputTemplate)
                            .WriteTo.CallbackSink(callback, name)
                            .WriteTo.OpenTelemetry(options =>
                            {
                                options.Endpoint = otelEndpoint;
                                options.Protocol = sinksOtelProtocol;
                                options.Headers = otelHeaders;
                                options.ResourceAttributes = new Dictionary<string, object>
                                {
                                    ["service.name"] = otelServiceName,
                                    ["service.instance.id"] = otelServiceInstanceId
                                };
                            })
                            .CreateLogger();
                    }
                }
            }

            // This first event passes through every sink just configured, the callback included;
            // "{0}" is a positional Serilog property filled with name.
            _logger.Information("Logger created for {0}", name);
        }

        public void Uninitialize()
        {
            // The field is cleared before disposal, so Log calls that read it afterwards see null
            // and skip; a second Uninitialize finds null and does nothing.
            var logger = _logger;
            _logger = null;
            logger?.Dispose();
        }

        /// <summary>
        /// The message is a Serilog template whose properties are filled from list in order; Debug
        /// events reach the callback as level 0.
        /// </summary>
        public void LogDebug(string message, params object[] list)
        {
            _logger?.Debug(message, list);
        }

        public void LogInfo(string message, params object[] list)
        {
            _logger?.Information(message, list);
        }

        public void LogWarning(string message, params object[] list)
        {
            _logger?.Warning(message, list);
        }

        public void LogError(string message, params object[] list)
        {
            _logger?.Error(message, list);
        }

        /// <summary>
        /// Strings compare by value, a null protocol equals only null, headers compare by content,
        /// and the callback compares by reference, so a new callback object with the same behaviour
        /// still forces a rebuild. The first difference returns false.
        /// </summary>
        public bool IsEqual(string name,
            bool logToConsole,
            string filePath,
            string otelEndpoint,
            LoggerOtelExportProtocolType? otelProtocol,
            Dictionary<string, string> otelHeaders,
            string otelServiceName,
            string otelServiceInstanceId,
            ILoggerCallback callback = null)
        {
            if (_lastName != name)
                return false;
            if (_lastLogToConsole != logToConsole)
                return false;
            if (_lastFilePath != filePath)
                return false;
            if (_lastOtelEndpoint != otelEndpoint)
                return false;
            if (_lastOtelProtocol != otelProtocol)
                return false;
            if (!DictionariesAreEqual(_lastOtelHeaders, otelHeaders))
                return false;
            if (_lastOtelServiceName != otelServiceName)
                return false;
            if (_lastOtelServiceInstanceId != otelServiceInstanceId)
                return false;
            if (_lastCallback != callback)
                return false;

            return true;
        }

        /// <summary>
        /// The same instance, including both null, counts as equal without inspecting contents,
        /// while null against an empty dictionary does not. Equal counts, plus every key of a found
        /// in b with an equal value, mean the key sets match. Example: {"k":"1"} and {"k":"2"} pass
        /// the count check but fail on the value.
        /// </summary>
        public bool DictionariesAreEqual<TKey, TValue>(Dictionary<TKey, TValue> a, Dictionary<TKey, TValue> b)
        {
            if (ReferenceEquals(a, b))
                return true;

            if (a == null || b == null)
                return false;

            if (a.Count != b.Count)
                return false;

            // The default comparer handles null values, so two null header values compare as
            // equal.
            var valueComparer = EqualityComparer<TValue>.Default;

            foreach (var kvp in a)
            {
                // Lookup uses b's key comparer, so a case-insensitive b can match keys that a
                // holds in a different case.
                if (!b.TryGetValue(kvp.Key, out var valueInB))
                    return false;

                if (!valueComparer.Equals(kvp.Value, valueInB))
                    return false;
            }

            return true;
        }
    }
}
