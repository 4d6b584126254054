/*
 * Checks two parts of telemetry setup: that an API key stored encrypted reaches the OTLP collector
 * unchanged in its header, and that replacing a Logger's file releases the old file.
 */
using System.Net;
using System.Net.Sockets;
using Alrenex.Talvivex.Common.DataProtection;
using Alrenex.Talvivex.Common.Logging;
using Alrenex.Talvivex.Common.Telemetry;
using Xunit;

namespace Common.Status.Tests;

public class TelemetrySettingsTests
{
    [Fact]
    public void ApiKeyReachesTheCollectorAsStoredAndAnUndecryptableKeyStillBuildsTheFactory()
    {
        var root = Directory.CreateTempSubdirectory("talvivex-otel").FullName;
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var endpoint = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
        probe.Stop();
        using var listener = new HttpListener();
        listener.Prefixes.Add(endpoint);
        listener.Start();
        // Takes only the first request, closes it and returns its X-API-KEY header.
        var received = listener.GetContextAsync().ContinueWith(t => { t.Result.Response.Close(); return t.Result.Request.Headers["X-API-KEY"]; });
        try
        {
            var store = new SecureStore(Path.Combine(root, "secret"), "", "telemetry", "tests");
            // The key holds +, /, = and &, which would change if the key were re-encoded on its
            // way to the header.
            const string key = "a+b/c=d&e";
            // ApiKey holds the Base64 of the encrypted key, which the factory decrypts with the
            // same store.
            var settings = new OtelSettings("", true, false, false, new Uri(endpoint), OtelExportProtocolType.HttpProtobuf, 30000,
                OtelAuthenticationSchemeType.ApiKey, null, null, "X-API-KEY", Convert.ToBase64String(store.StoreString(key)), store);
            using (var factory = settings.CreateOtelFactory("tests", "tests", "tests"))
                factory.StartActivity("call")!.Dispose(); // disposing the factory exports the trace
            Assert.True(received.Wait(TimeSpan.FromSeconds(30)));
            Assert.Equal(key, received.Result);

            // A Base64 value that the store did not produce; creating and disposing the factory
            // must still not throw.
            settings.ApiKey = "bm55WUThB4C1mDMcDP==";
            settings.CreateOtelFactory("tests", "tests", "tests").Dispose();
        }
        finally
        {
            listener.Stop();
            Directory.Delete(root, true);
        }
    }

    [Fact]
    public void ReinitializingALoggerWithAnotherFileReleasesTheFirst()
    {
        var folder = Directory.CreateTempSubdirectory("talvivex-log").FullName;
        var logger = new Logger();
        logger.Reinitialize("tests", false, Path.Combine(folder, "a.log"), null, null, null, null, null);
        // After this call, the file opened for a.log, which appears as a-*.txt, must be closed;
        // Single also needs exactly one such file.
        logger.Reinitialize("tests", false, Path.Combine(folder, "b.log"), null, null, null, null, null);
        // Only a file no one holds open can be opened unshared.
        new FileStream(Directory.GetFiles(folder, "a-*.txt").Single(), FileMode.Open, FileAccess.ReadWrite, FileShare.None).Dispose();
        logger.Uninitialize();
        Directory.Delete(folder, true);
    }
}
