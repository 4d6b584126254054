/*
 * Builds and holds the OpenTelemetry tracing pipeline for one service, and creates meter providers
 * on request. Initialize fixes the service name, a deterministic instance id and the source name,
 * then calls ApplySettings. ApplySettings disposes the old TracerProvider and ActivitySource and
 * builds new ones when tracing is enabled. Reinitialize repeats this with settings read from a
 * file. Every StartActivity and CreateActivity overload goes through the shared _activitySource,
 * which is null while tracing is off, so they then return null.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using OpenTelemetry;
using OpenTelemetry.Resources;
using OpenTelemetry.Metrics;
using OpenTelemetry.Trace;
using OpenTelemetry.Exporter;
using Alrenex.Talvivex.Common.Interfaces;

namespace Alrenex.Talvivex.Common.Telemetry
{
    public class OtelFactory : IOtelFactory
    {
        private TracerProvider TracerProvider;
        private ActivitySource _activitySource;
        /// <summary>
        /// Fixed namespace for NameToUUID, so a given baseInstanceId always yields the same
        /// ServiceInstanceId.
        /// </summary>
        const string OtelNamespaceUUID = "4d63009a-8d0f-11ee-aad7-4c796ed8e320";

        // Instance variables
        public string ServiceName { get; private set; }

        public string ServiceNameWithInstanceSuffix { get { return ServiceName + Settings.ServiceInstanceNameSuffix; } }

        public string ServiceInstanceId { get; private set; }

        public string ActivitySourceName { get; private set; }

        public IOtelSettings Settings { get; private set; }

        public string AuthenticationHeaders { get; set; }

        public event EventHandler OnSettingsUpdated;

        /// <summary>
        /// Sets the identity fields that ApplySettings uses to build the tracer; ServiceName and
        /// ServiceInstanceId stay fixed through later reapplies.
        /// </summary>
        public void Initialize(string serviceName, string baseInstanceId, string activitySourceName, IOtelSettings settings, string authenticationHeaders)
        {
            ServiceName = serviceName;
            ServiceInstanceId = NameToUUID(Guid.Parse(OtelNamespaceUUID), baseInstanceId).ToString();
            ActivitySourceName = activitySourceName;
            // Uninitialize inside ApplySettings disposes this source straight away, and it is
            // replaced only if tracing is enabled.
            _activitySource = new ActivitySource(ActivitySourceName, "");
            Settings = settings;
            ApplySettings(settings);
        }

        public ActivitySource ActivitySource { get { return _activitySource; } }

        /// <summary>
        /// Only HttpProtobuf maps to HTTP; every other value falls back to gRPC.
        /// </summary>
        private OtlpExportProtocol ConvertExportProtocol(OtelExportProtocolType exportProtocol)
        {
            return (exportProtocol == OtelExportProtocolType.HttpProtobuf) ? OtlpExportProtocol.HttpProtobuf : OtlpExportProtocol.Grpc;
        }

        /// <summary>
        /// ReadFromFile returns default settings when the file is missing or unreadable. Those
        /// defaults have tracing off, so in that case the tracer is torn down.
        /// </summary>
        public void Reinitialize(string filename, ISecureStore secureStore)
        {
            OtelSettings newSettings = OtelSettings.ReadFromFile(filename, secureStore);
            ApplySettings(newSettings);
        }

        /// <summary>
        /// Replaces the whole tracing pipeline in this order: dispose the old one, recompute the
        /// headers, store the settings, build a TracerProvider listening to ActivitySourceName,
        /// recreate the source, then raise OnSettingsUpdated. Any exception leaves tracing off, is
        /// only written to the console, and raises no event.
        /// </summary>
        private void ApplySettings(IOtelSettings settings)
        {
            try
            {
                Uninitialize();

                AuthenticationHeaders = settings.GetAuthenticationHeadersAsString();

                // Settings is replaced before the build, so after a failed build the factory keeps
                // the new settings with tracing off, and later meter providers use them.
                Settings = settings;
                if (settings.IsTracingEnabled)
                {
                    TracerProvider = Sdk.CreateTracerProviderBuilder()
                        .AddOtlpExporter(opt =>
                        {
                            // With HttpProtobuf an endpoint set in code is used as is, so the traces path is
                            // added to it, as the log sink adds /v1/logs to the same endpoint.
                            opt.Endpoint = settings.ExportProtocol == OtelExportProtocolType.HttpProtobuf ? new Uri(settings.EndpointUrl.AbsoluteUri.TrimEnd('/') + "/v1/traces") : settings.EndpointUrl;
                            opt.Protocol = ConvertExportProtocol(settings.ExportProtocol);
                            opt.Headers = AuthenticationHeaders;
                        })
                        .AddSource(ActivitySourceName)
                        .SetResourceBuilder(ResourceBuilder.CreateDefault()
                            .AddService(ServiceName + settings.ServiceInstanceNameSuffix, autoGenerateServiceInstanceId:false, serviceInstanceId: ServiceInstanceId)
                        )
                        .Build();
                    // A fresh source is needed because Uninitialize disposed the previous one. It
                    // has the same ActivitySourceName, so the new provider's AddSource picks it
                    // up.
                    _activitySource = new ActivitySource(ActivitySourceName, "");
                }
                else
                {
                    // With tracing off, every StartActivity and CreateActivity overload returns
                    // null, so callers must handle a null Activity.
                    _activitySource = null;
                    TracerProvider = null;
                }

                this.OnSettingsUpdated?.Invoke(this, null);
            }
            catch (Exception ex)
            {
                _activitySource = null;
                TracerProvider = null;
                Console.WriteLine($"Telemetry tracer provider unavailable. {ex.Message}");
            }
        }

        /// <summary>
        /// Builds a separate MeterProvider for one meter name, or returns null when metering is off
        /// or the build throws. The factory keeps no reference to it, so Uninitialize and Dispose
        /// do not dispose it and ApplySettings does not rebuild it.
        /// </summary>
        public MeterProvider CreateMeterProvider(string meterName, out string sanitizedMeterName)
        {
            sanitizedMeterName = null;

            // Snapshot, so the endpoint, protocol and resource all come from one settings object.
            IOtelSettings currentSettings = Settings;
            if (!currentSettings.IsMeteringEnabled)
                return null;

            try
            {
                sanitizedMeterName = SanitizeName(meterName);
                MeterProvider meterProvider = Sdk.CreateMeterProviderBuilder()
                    .AddOtlpExporter((options, metricReaderOptions) =>
                    {
                        // Unlike the traces exporter, this uses the endpoint unchanged, even for
                        // HttpProtobuf.
                        options.Endpoint = currentSettings.EndpointUrl;
                        options.Protocol = ConvertExportProtocol(currentSettings.ExportProtocol);
                        options.Headers = AuthenticationHeaders;
                        // This reads Settings at run time, not the captured currentSettings, so a reapply
                        // between the call and the build can mix interval and endpoint from two
                        // settings.
                        metricReaderOptions.PeriodicExportingMetricReaderOptions.ExportIntervalMilliseconds = Settings.MetricsExportIntervalMilliseconds;
                    })
                    .AddMeter(sanitizedMeterName)
                    .SetResourceBuilder(ResourceBuilder.CreateDefault()
                        .AddService(ServiceName + currentSettings.ServiceInstanceNameSuffix, autoGenerateServiceInstanceId: false, serviceInstanceId: ServiceInstanceId)
                    )
                    .Build();

                return meterProvider;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Telemetry meter {meterName} unavailable. {ex.Message}");
            }
            return null;
        }

        /// <summary>
        /// Besides a null source, ActivitySource.StartActivity also returns null when no listener
        /// samples the activity.
        /// </summary>
        public Activity StartActivity(string name)
        {
            if (_activitySource != null)
            {
                name = SanitizeName(name);
                return _activitySource.StartActivity(name);
            }
            return null;
        }

        public Activity StartActivity(string name, ActivityKind activityKind)
        {
            if (_activitySource != null)
            {
                name = SanitizeName(name);
                return _activitySource.StartActivity(name, activityKind);
            }
            return null;
        }

        public Activity StartActivity(string name, ActivityLink? link)
        {
            if (_activitySource != null)
            {
                name = SanitizeName(name);
                // A missing link becomes a null links array, which ActivitySource treats as no
                // links.
                ActivityLink[] links = link.HasValue ? new ActivityLink[] { link.Value } : null;
                return _activitySource.StartActivity(name, ActivityKind.Internal, default(ActivityContext), null, links, default);
            }
            return null;
        }

        /// <summary>
        /// Creates the activity first instead of starting it, because the remote parent id and
        /// trace state must be set before Start to take effect. When the source is null, the result
        /// is null.
        /// </summary>
        public Activity StartActivity(string name, string traceParentId, string traceState, ActivityKind activityKind)
        {
            Activity activity = CreateActivity(name, activityKind);
            if (activity != null)
            {
                activity.SetParentId(traceParentId);
                activity.TraceStateString = traceState;
            }
            activity?.Start();
            return activity;
        }

        /// <summary>
        /// Returns an unstarted activity, or null when tracing is off or nothing listens; the
        /// caller must call Start.
        /// </summary>
        public Activity CreateActivity(string name, ActivityKind activityKind)
        {
            if (_activitySource != null)
            {
                name = SanitizeName(name);
                return _activitySource.CreateActivity(name, activityKind);
            }
            return null;
        }

        public Activity CreateActivity(string name, ActivityKind activityKind, ActivityLink link)
        {
            if (_activitySource != null)
            {
                name = SanitizeName(name);
                return _activitySource.CreateActivity(name, activityKind, default(ActivityContext), null, new ActivityLink[] { link });
            }
            return null;
        }

        public Activity CreateActivity(string name, ActivityKind activityKind, ActivityLink[] links)
        {
            if (_activitySource != null)
            {
                name = SanitizeName(name);
                return _activitySource.CreateActivity(name, activityKind, default(ActivityContext), null, links);
            }
            return null;
        }

        private static string AllowedNameChars = "_.-/";

        /// <summary>
        /// Maps any name to one that starts with a letter and holds only letters, digits and the
        /// characters _.-/, replacing each other character with an underscore; null or empty gives
        /// "a". A non-letter first character gets an 'a' in front of it, for example "9 lives!"
        /// becomes "a9_lives_" and "_x" becomes "a_x".
        /// </summary>
        public string SanitizeName(string name)
        {
            if (string.IsNullOrEmpty(name))
                return "a";

            StringBuilder sb = new StringBuilder();
            if (!char.IsLetter(name[0]))
                sb.Append('a');

            foreach (char c in name)
            {
                if (char.IsLetterOrDigit(c) || AllowedNameChars.Contains(c))
                    sb.Append(c);
                else
                    sb.Append('_');
            }
            return sb.ToString();
        }



        /// <summary>
        /// Derives a name-based UUID: SHA-1 over the namespace Guid's bytes followed by the UTF-8
        /// name, cut to 16 bytes, with the version and variant bits set, so equal inputs always
        /// give the same Guid.
        /// </summary>
        private static Guid NameToUUID(Guid namespaceUUID, string name)
        {
            byte[] namespaceBytes = namespaceUUID.ToByteArray();
            byte[] nameBytes = Encoding.UTF8.GetBytes(name);
            byte[] combinedArray = namespaceBytes.Concat(nameBytes).ToArray();
            byte[] hash;
            using (SHA1 sha = SHA1.Create())
            {
                hash = sha.ComputeHash(combinedArray);
            }
            // SHA-1 yields 20 bytes; this drops the last 4.
            Array.Resize(ref hash, 16);
            // The top nibble of byte 6 becomes 5, the version field.
            hash[6] &= 0x0F;
            hash[6] |= (byte)(5 << 4);
            // The top two bits of byte 8 become binary 10, the variant field.
            hash[8] &= 0x3F;
            hash[8] |= 0x80;

            return (Guid)DecodeGuid(hash);
        }

        /// <summary>
        /// On little-endian hosts the first three Guid fields are byte-swapped before Guid(byte[]),
        /// which reads those fields little-endian. As a result the Guid's string shows the bytes in
        /// array order, so bytes 00 01 02 03 start the string with "00010203".
        /// </summary>
        public static object DecodeGuid(ReadOnlySpan<byte> bytes)
        {
            if (BitConverter.IsLittleEndian)
            {
#pragma warning disable CA1416 // This call site is reachable on all platforms
                return new Guid(SwapGuidBytes(bytes.ToArray()));
#pragma warning restore CA1416 // This call site is reachable on all platforms
            }
            else
            {
                return new Guid(bytes.ToArray());
            }
        }

        // Only used on little-endian processors
        private static byte[] SwapGuidBytes(byte[] bytes)
        {
            byte[] swappedBytes = new byte[16];
            // Bytes 8 to 15 stay as copied; only the first eight are reordered.
            bytes.CopyTo(swappedBytes, 0);
            swappedBytes[0] = bytes[3];
            swappedBytes[1] = bytes[2];
            swappedBytes[2] = bytes[1];
            swappedBytes[3] = bytes[0];
            swappedBytes[4] = bytes[5];
            swappedBytes[5] = bytes[4];
            swappedBytes[6] = bytes[7];
            swappedBytes[7] = bytes[6];
            return swappedBytes;
        }

        /// <summary>
        /// The fields are cleared first, so StartActivity sees null rather than a disposed source;
        /// the source is then disposed before the provider it feeds.
        /// </summary>
        private void Uninitialize()
        {
            TracerProvider tracerProvider = TracerProvider;
            TracerProvider = null;
            ActivitySource activitySource = _activitySource;
            _activitySource = null;
            activitySource?.Dispose();
            tracerProvider?.Dispose();
        }

        /// <summary>
        /// Disposes only the tracing pipeline; meter providers handed out earlier stay alive.
        /// </summary>
        public void Dispose()
        {
            Uninitialize();
        }
    }
}
