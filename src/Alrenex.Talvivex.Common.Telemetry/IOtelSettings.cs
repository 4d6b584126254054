/*
 * Declares the settings contract for exporting OpenTelemetry traces, logs and metrics, covering
 * the endpoint, the protocol and the credentials for one authentication scheme, plus helpers that
 * encrypt or decrypt text and build authentication headers.
 */
using Alrenex.Talvivex.Common.Interfaces;
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Alrenex.Talvivex.Common.Telemetry
{
	public interface IOtelSettings
	{
		public string ServiceInstanceNameSuffix { get; }
		public bool IsTracingEnabled { get; }
		public bool IsLoggingEnabled { get; }
		public bool IsMeteringEnabled { get; }
		public Uri EndpointUrl { get; }
		public OtelExportProtocolType ExportProtocol { get; }
		public int MetricsExportIntervalMilliseconds { get; }
		/// <summary>
		/// With this converter, System.Text.Json reads and writes the scheme by its name, such as
		/// "ApiKey", rather than by its number.
		/// </summary>
		[JsonConverter(typeof(JsonStringEnumConverter))]
		public OtelAuthenticationSchemeType AuthenticationScheme { get; }
		public string Username { get; set; }
		public string Password { get; set; }
		public string ApiKeyHeaderName { get; set; }
		public string ApiKey { get; set; }
		public ISecureStore SecureStore { get; }
		public string ToDecryptedStringOrNull(string encryptedText);
		public string ToEncryptedStringOrNull(string plainText);
		/// <summary>
		/// Returns the same headers as the dictionary form, but joined into a single string.
		/// </summary>
		public string GetAuthenticationHeadersAsString();
		public Dictionary<string, string> GetAuthenticationHeadersAsDictionary();
	}

	public enum OtelExportProtocolType
	{
		Grpc,
		HttpProtobuf
	}

	public enum OtelAuthenticationSchemeType
	{
		None,
		Basic,
		ApiKey
	}
}
