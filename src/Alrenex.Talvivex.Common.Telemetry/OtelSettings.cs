/*
 * Holds the telemetry configuration, loads and saves it as JSON, and turns it into an OtelFactory.
 * Credentials are kept in encrypted form, as base64 of what the ISecureStore returns, and are
 * decrypted only when authentication headers are built. The full constructor, ReadFromFile and
 * WriteToFile run ValidateSettings, which fills in missing values in place. ReadFromFile falls
 * back to the defaults when the file is missing or unreadable.
 */
using System;
using Alrenex.Talvivex.Common.Interfaces;
using System.IO;
using System.Text.Json.Serialization;
using System.Text;

namespace Alrenex.Talvivex.Common.Telemetry
{
    public class OtelSettings : IOtelSettings
    {
        // optional name suffix to help identify service instance (e.g. which customer/instance)
        public string ServiceInstanceNameSuffix { get; set; }
        public bool IsTracingEnabled { get; set; }
        public bool IsLoggingEnabled { get; set; }
        public bool IsMeteringEnabled { get; set; }

        /// <summary>
        /// Used as given for gRPC and for metrics; the tracer appends /v1/traces to it for
        /// HttpProtobuf.
        /// </summary>
        public Uri EndpointUrl { get; set; }

        [JsonConverter(typeof(JsonStringEnumConverter))]
        public OtelExportProtocolType ExportProtocol { get; set; }

        // export interval in milliseconds
        public int MetricsExportIntervalMilliseconds { get; set; }

        [JsonConverter(typeof(JsonStringEnumConverter))]
        public OtelAuthenticationSchemeType AuthenticationScheme { get; set; }

        /// <summary>
        /// Username, Password and ApiKey hold encrypted base64 strings, which are decrypted with
        /// the secure store when headers are built.
        /// </summary>
        public string Username { get; set; }
        public string Password { get; set; }

        public string ApiKeyHeaderName { get; set; }
        public string ApiKey { get; set; }

        /// <summary>
        /// GetDefaultSettings uses 30000 ms. ValidateSettings raises anything below 1000 ms,
        /// including a 0 left by JSON that lacks the value, to 1000.
        /// </summary>
        private const int DefaultCollectorExportIntervalMilliseconds = 30000;
        private const int MinCollectorExportIntervalMilliseconds = 1000;

        /// <summary>
        /// Not serialized, because System.Text.Json skips private fields, so ReadFromFile attaches
        /// the store after deserializing. Without a store, decryption fails and yields null.
        /// </summary>
        private ISecureStore _secureStore;

        public OtelSettings()
        {
        }

        public OtelSettings(string serviceInstanceNameSuffix, bool isTracingEnabled, bool isMeteringEnabled, bool isLoggingEnabled, Uri endpointUrl, OtelExportProtocolType exportProtocol,
            int metricsExportIntervalMilliseconds, OtelAuthenticationSchemeType authenticationScheme, string username, string password, string apiKeyHeaderName, string apiKey, ISecureStore secureStore)
        {
            ServiceInstanceNameSuffix = serviceInstanceNameSuffix;

            IsTracingEnabled = isTracingEnabled;
            IsMeteringEnabled = isMeteringEnabled;
            IsLoggingEnabled = isLoggingEnabled;
            EndpointUrl = endpointUrl;
            ExportProtocol = exportProtocol;
            MetricsExportIntervalMilliseconds = metricsExportIntervalMilliseconds;

            AuthenticationScheme = authenticationScheme;
            Username = username;
            Password = password;
            ApiKeyHeaderName = apiKeyHeaderName;
            ApiKey = apiKey;

            _secureStore = secureStore;

            ValidateSettings(this);
        }

        /// <summary>
        /// Kept out of JSON, so the store is never written out with the settings.
        /// </summary>
        [JsonIgnore]
        public ISecureStore SecureStore { get{ return _secureStore; } }

        /// <summary>
        /// The headers computed here are passed in, and ApplySettings inside Initialize computes
        /// them again from this object.
        /// </summary>
        public IOtelFactory CreateOtelFactory(string serviceName, string baseInstanceId, string activitySourceName)
        {
            OtelFactory factory = new OtelFactory();
            string authenticationHeaders = GetAuthenticationHeadersAsString();
            factory.Initialize(serviceName, baseInstanceId, activitySourceName, this, authenticationHeaders);
            return factory;
        }

        /// <summary>
        /// Null input, invalid base64, a missing store or any store error all give null, so callers
        /// cannot tell a failure apart from no value.
        /// </summary>
        public string ToDecryptedStringOrNull(string encryptedText)
        {
            if (encryptedText != null)
            {
                try
                {
                    return _secureStore.RetrieveString(Convert.FromBase64String(encryptedText));
                }
                catch { }
            }
            return null;
        }

        /// <summary>
        /// Inverse of ToDecryptedStringOrNull: stores the text and base64-encodes the returned
        /// bytes; returns null on null input or any failure.
        /// </summary>
        public string ToEncryptedStringOrNull(string plainText)
        {
            if (plainText != null)
            {
                try
                {
                    return Convert.ToBase64String(_secureStore.StoreString(plainText));
                }
                catch { }
            }
            return null;
        }

        /// <summary>
        /// A part that cannot be decrypted becomes empty, so a bad password yields credentials for
        /// "user:".
        /// </summary>
        private string GetBasicAuthCredentials()
        {
            string username = ToDecryptedStringOrNull(Username);
            string password = ToDecryptedStringOrNull(Password);
            return Convert.ToBase64String(Encoding.UTF8.GetBytes($"{username}:{password}"));
        }

        /// <summary>
        /// Returns the exporter's name=value header string. Basic needs both Username and Password
        /// set, ApiKey needs ApiKey set, and anything else, including None, gives null. Basic with
        /// user u and password p gives "Authorization=Basic dTpw".
        /// </summary>
        public string GetAuthenticationHeadersAsString()
        {
            if (AuthenticationScheme == OtelAuthenticationSchemeType.Basic && !string.IsNullOrEmpty(Username) && !string.IsNullOrEmpty(Password))
            {
                string credentials = GetBasicAuthCredentials();
                return $"Authorization=Basic {credentials}";
            }
            else
            if (AuthenticationScheme == OtelAuthenticationSchemeType.ApiKey && !string.IsNullOrEmpty(ApiKey))
            {
                string apiKey = ToDecryptedStringOrNull(ApiKey);
                // Values are percent-encoded for the name=value header string, which the exporter
                // decodes; the dictionary variant passes them raw. A key that cannot be decrypted
                // becomes empty.
                var encodedHeaderName = Uri.EscapeDataString(ApiKeyHeaderName);
                var encodedApiKey = Uri.EscapeDataString(apiKey ?? string.Empty);
                return $"{encodedHeaderName}={encodedApiKey}";
            }
            return null;
        }

        /// <summary>
        /// Makes the same choice as the string form, but returns raw values, and an empty
        /// dictionary instead of null. An API key that cannot be decrypted gives a null value.
        /// </summary>
        public System.Collections.Generic.Dictionary<string, string> GetAuthenticationHeadersAsDictionary()
        {
            if (AuthenticationScheme == OtelAuthenticationSchemeType.Basic && !string.IsNullOrEmpty(Username) && !string.IsNullOrEmpty(Password))
            {
                string credentials = GetBasicAuthCredentials();
                return new System.Collections.Generic.Dictionary<string, string>()
                {
                    { "Authorization", $"Basic {credentials}" }
                };
            }
            else
            if (AuthenticationScheme == OtelAuthenticationSchemeType.ApiKey && !string.IsNullOrEmpty(ApiKey))
            {
                string apiKey = ToDecryptedStringOrNull(ApiKey);
                return new System.Collections.Generic.Dictionary<string, string>()
                {
                    { ApiKeyHeaderName, apiKey }
                };
            }
            return new System.Collections.Generic.Dictionary<string, string>();
        }

        /// <summary>
        /// The store is attached before ValidateSettings so the returned object can decrypt. Any
        /// exception, including from a file holding only JSON null, prints a message and returns
        /// the defaults.
        /// </summary>
        public static OtelSettings ReadFromFile(string filename, ISecureStore secureStore)
        {
            try
            {
                if (File.Exists(filename))
                {
                    using (StreamReader sr = new StreamReader(filename))
                    {
                        OtelSettings settings = System.Text.Json.JsonSerializer.Deserialize<OtelSettings>(sr.ReadToEnd());
                        settings._secureStore = secureStore;
                        ValidateSettings(settings);
                        return settings;
                    }
                }
                else
                    return GetDefaultSettings(secureStore);
            }
            catch (Exception ex)
            {
                Console.WriteLine("OpenTelemetry settings not readable; reverting to default settings. " + ex.Message);
                return GetDefaultSettings(secureStore);
            }
        }

        /// <summary>
        /// ValidateSettings may change the passed object before it is written, and credentials are
        /// written in encrypted form. On failure it prints the error and returns false.
        /// </summary>
        public static bool WriteToFile(string filename, OtelSettings settings)
        {
            try
            {
                ValidateSettings(settings);
                string settingsJsonStr = System.Text.Json.JsonSerializer.Serialize(settings);
                File.WriteAllText(filename, settingsJsonStr);
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine("OpenTelemetry settings not updated. " + ex.Message);
            }
            return false;
        }

        /// <summary>
        /// All signals off, gRPC to localhost:4317, a 30000 ms interval and no authentication.
        /// </summary>
        public static OtelSettings GetDefaultSettings(ISecureStore secureStore)
        {
            return new OtelSettings("", false, false, false, new Uri("http://localhost:4317"),
                 OtelExportProtocolType.Grpc, DefaultCollectorExportIntervalMilliseconds,
                 OtelAuthenticationSchemeType.None, null, null, null, null, secureStore);
        }

        /// <summary>
        /// Goes from a config file straight to a factory; the defaults apply if the file cannot be
        /// read.
        /// </summary>
        public static IOtelFactory CreateOtelFactoryFromFile(string serviceName, string baseInstanceId, string activitySourceName, string configFilename, ISecureStore secureStore)
        {
            OtelSettings settings = ReadFromFile(configFilename, secureStore);
            return settings.CreateOtelFactory(serviceName, baseInstanceId, activitySourceName);
        }

        /// <summary>
        /// Keeps a random Guid in service.id inside the given folder, so the base id, and with it
        /// ServiceInstanceId, stays the same across restarts. On any I/O error a new random id is
        /// returned on each call and is not saved. The file text is returned as read.
        /// </summary>
        public static string GetOrCreateServiceBaseId(string instanceIdFolderName)
        {
            string baseInstanceId;
            try
            {
                string instanceIdPath = Path.Combine(instanceIdFolderName, "service.id");
                if (!File.Exists(instanceIdPath))
                {
                    baseInstanceId = Guid.NewGuid().ToString();
                    File.WriteAllText(instanceIdPath, baseInstanceId);
                }
                else
                {
                    baseInstanceId = File.ReadAllText(instanceIdPath);
                }
            }
            catch
            {
                baseInstanceId = Guid.NewGuid().ToString();
            }
            return baseInstanceId;
        }

        /// <summary>
        /// Fills gaps in place: a null suffix becomes empty, an interval of 0 or 500 becomes 1000,
        /// and an empty ApiKeyHeaderName becomes X-API-KEY.
        /// </summary>
        private static void ValidateSettings(OtelSettings settings)
        {
            // Initialize missing values
            if (string.IsNullOrEmpty(settings.ServiceInstanceNameSuffix))
            {
                settings.ServiceInstanceNameSuffix = string.Empty;
            }
            if (settings.MetricsExportIntervalMilliseconds < MinCollectorExportIntervalMilliseconds)
            {
                settings.MetricsExportIntervalMilliseconds = MinCollectorExportIntervalMilliseconds;
            }
            if (string.IsNullOrEmpty(settings.ApiKeyHeaderName))
            {
                settings.ApiKeyHeaderName = "X-API-KEY";
            }
        }
    }
}
