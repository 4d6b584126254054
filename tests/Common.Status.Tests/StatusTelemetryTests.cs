/*
 * Runs the CSV and SOAP connector services once per test class through ServicesFixture and drives
 * them only over IPC. A data terminal channel to each service triggers logging and applies
 * telemetry settings, and a status channel receives the streamed logs. Each theory runs once per
 * connector, with Ids mapping the connector name to its service id, status service id and module
 * name. Errors are caused on purpose by asking for an unknown topic, so the tests can watch a
 * known log text arrive through the status stream or as an OTLP export to a local HTTP listener.
 */
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Threading.Channels;
using Alrenex.Talvivex.Common.IPC;
using Alrenex.Talvivex.Common.IPC.Client;
using Alrenex.Talvivex.Common.IPC.Contracts;
using Alrenex.Talvivex.Common.IPC.Contracts.DataTerminalRequests;
using Alrenex.Talvivex.Common.IPC.Contracts.StatusProviderRequests;
using Alrenex.Talvivex.Common.IPC.Server;
using Alrenex.Talvivex.Common.Logging;
using Alrenex.Talvivex.Common.ServiceHost;
using Alrenex.Talvivex.Connector.CSV.IPC.Contracts;
using Alrenex.Talvivex.Connector.SOAP.IPC.Contracts;
using Xunit;
using Contracts = Alrenex.Talvivex.Common.IPC.Contracts.Common;

namespace Common.Status.Tests;

// Starts both connector services (017 CSV, 028 SOAP) in this process on one temporary data folder, as the platform
// runs them side by side; the tests reach them only through their IPC (service and status service endpoints).
public sealed class ServicesFixture : IDisposable
{
    public readonly string DataFolder;
    public readonly ServiceEndpoints Endpoints;
    public readonly Alrenex.Talvivex.Connector.CSV.Core.Service Csv;
    public readonly Alrenex.Talvivex.Connector.SOAP.Core.Service Soap;
    readonly string _root;

    public ServicesFixture()
    {
        _root = Directory.CreateTempSubdirectory("talvivex-status").FullName;
        DataFolder = Path.Combine(_root, "data");
        // ServiceSettings reads appsettings.json beside the ServiceHost assembly.
        File.WriteAllText(Path.Combine(AppContext.BaseDirectory, "appsettings.json"),
            $"{{\"Vendor\":\"Alrenex\",\"Product\":\"Talvivex\",\"LaunchAPI\":\"false\",\"DataFolder\":\"{DataFolder}\",\"SecretFolder\":\"{Path.Combine(_root, "secret")}\"}}");
        // ServiceSettings is built only after the file is written, so both services read the
        // temporary data and secret folders from it.
        var csv = new ServiceSettings(null, CommonCSV64.ModuleName, CommonCSV64.ShortModuleName, CommonCSV64.DefaultPodServicePort, CommonCSV64.DefaultPodStatusServicePort, false);
        // Each service gets its own SecureStore under its module folder inside the shared secret
        // folder.
        Csv = new(new Alrenex.Talvivex.Connector.CSV.Core.ServiceIds64bit(), new Alrenex.Talvivex.Common.DataProtection.SecureStore(csv.SecretFolder, csv.ModuleParentFolder, csv.ModuleName, "tests"), csv);
        var soap = new ServiceSettings(null, CommonSOAP64.ModuleName, CommonSOAP64.ShortModuleName, CommonSOAP64.DefaultPodServicePort, CommonSOAP64.DefaultPodStatusServicePort, false);
        Soap = new(new Alrenex.Talvivex.Common.DataProtection.SecureStore(soap.SecretFolder, soap.ModuleParentFolder, soap.ModuleName, "tests"), soap);
        Csv.Initialize();
        Csv.Start();
        Soap.Initialize();
        Soap.Start();
        // Clients look up the services' endpoints in the same data folder the services were given.
        Endpoints = new ServiceEndpoints(DataFolder, new NullLogger());
    }

    public void Dispose()
    {
        Csv.Stop();
        Soap.Stop();
        // Deleting can fail while files are still held; that is ignored so disposal does not fail
        // the tests.
        try { Directory.Delete(_root, true); } catch (IOException) { }
    }
}

public class StatusTelemetryTests : IClassFixture<ServicesFixture>
{
    static readonly TimeSpan Timeout = TimeSpan.FromSeconds(30);
    readonly ServicesFixture _fx;

    public StatusTelemetryTests(ServicesFixture fx) => _fx = fx;

    /// <summary>
    /// Any name other than csv selects the SOAP ids.
    /// </summary>
    static (Guid Service, Guid Status, string Module) Ids(string connector) => connector == "csv"
        ? (CommonCSV64.ConnectorServiceId, CommonCSV64.ConnectorStatusServiceId, CommonCSV64.ModuleName)
        : (CommonSOAP64.ConnectorServiceId, CommonSOAP64.ConnectorStatusServiceId, CommonSOAP64.ModuleName);

    // Receives the log messages a status service streams, through the status receiver dispatch (target 7).
    class Receiver : ITargetDispatchConcurrent, IStatusReceiver
    {
        /// <summary>
        /// Unbounded, so TryWrite never drops a message while the channel is open.
        /// </summary>
        public readonly Channel<string> Messages = Channel.CreateUnbounded<string>();
        public Task OnChannelConnected(IChannel channel) => Task.CompletedTask;
        public Task OnChannelDisconnected(IChannel channel) => Task.CompletedTask;
        /// <summary>
        /// A new StatusReceiverDispatch is made for each call and routes each operation to the
        /// Receive methods below.
        /// </summary>
        public Task DispatchToTarget(IChannel channel, RpcRoute route, byte[] payload) => new StatusReceiverDispatch(this).DispatchToOperation(channel, route, payload);
        public void ReceiveLogMessages(List<LogMessage> messages) => messages.ForEach(ReceiveLogMessage);
        public void ReceiveLogMessage(LogMessage message) => Messages.Writer.TryWrite(message.message);
        /// <summary>
        /// These tests do not check status nodes, so they are dropped.
        /// </summary>
        public void ReceiveStatusNodes(List<StatusNode> statusNodes) { }
        public void ReceiveStatusNode(StatusNode statusNode) { }
    }

    // Asking the data terminal for an unknown topic makes the connector log an error.
    async Task LogError(IChannel terminal) =>
        await terminal.SendAndReceiveAsync(Contracts.TargetIdDataTerminal, Contracts.DataTerminalOpIdGetTags, Serializer.Serialize(new GetTagsRequest { topicIds = new List<int> { 999 } })).WaitAsync(Timeout);

    async Task WaitFor(Receiver receiver, string text)
    {
        // Reads messages in arrival order and discards those without the text; any read that takes
        // over 30 s throws a TimeoutException and fails the test.
        while (!(await receiver.Messages.Reader.ReadAsync().AsTask().WaitAsync(Timeout)).Contains(text)) { }
    }

    [Theory]
    [InlineData("csv")]
    [InlineData("soap")]
    public async Task StatusServiceStreamsLogBacklogThenNewMessages(string connector)
    {
        var ids = Ids(connector);
        var terminal = new ClientChannelFactory(_fx.Endpoints).CreateChannel("tests", ids.Service, null, null, new NullLogger());
        var receiver = new Receiver();
        var status = new ClientTcpStream(0, "tests status", ids.Status, receiver, _fx.Endpoints, new NullLogger(), 30000);
        terminal.Start();
        try
        {
            // The error is logged before the status channel exists, so it can only arrive in the
            // backlog sent once logs are switched on.
            await LogError(terminal);
            status.Start();
            var route = SetStreamingOptionsRequest.CreateRoute();
            var response = Serializer.Deserialize<SetStreamingOptionsResponse>(await status.SendAndReceiveAsync(route.TargetId, route.OperationId,
                Serializer.Serialize(new SetStreamingOptionsRequest { options = StreamingOptions.Logs })).WaitAsync(Timeout));
            Assert.Equal(StreamingOptions.Logs, response.options);
            await WaitFor(receiver, "Invalid topic request"); // the backlog
            // The same status channel also answers a status request while it is streaming.
            Assert.Equal(1, (await new StatusProviderServiceRpc("tests", status).GetStatusAsync(0).WaitAsync(Timeout)).Id);

            await LogError(terminal);
            await WaitFor(receiver, "Invalid topic request"); // as it happens
        }
        finally
        {
            status.Stop();
            terminal.Stop();
        }
    }

    [Theory]
    [InlineData("csv")]
    [InlineData("soap")]
    public async Task AppliedTelemetrySettingsAreStoredAndExportOverOtlpUntilSwitchedOff(string connector)
    {
        var ids = Ids(connector);
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var endpoint = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
        probe.Stop();
        using var listener = new HttpListener();
        listener.Prefixes.Add(endpoint);
        listener.Start();
        var paths = new ConcurrentQueue<string>();
        // Acts as the OTLP collector: it records the path of each request and answers with an
        // empty response, and the loop ends by exception once the listener is stopped.
        _ = Task.Run(async () =>
        {
            while (listener.IsListening)
            {
                var context = await listener.GetContextAsync();
                paths.Enqueue(context.Request.Url!.AbsolutePath);
                context.Response.Close();
            }
        });
        var terminal = new ClientChannelFactory(_fx.Endpoints).CreateChannel("tests", ids.Service, null, null, new NullLogger());
        terminal.Start();
        try
        {
            async Task<bool> Apply(bool on) => Serializer.Deserialize<ApplyTelemetrySettingsResponse>(await terminal.SendAndReceiveAsync(Contracts.TargetIdDataTerminal,
                Contracts.DataTerminalOpIdApplyTelemetrySettings, Serializer.Serialize(new ApplyTelemetrySettingsRequest
                {
                    IsTracingEnabled = on, IsLoggingEnabled = on, EndpointUrl = new Uri(endpoint), Protocol = "HttpProtobuf", AuthenticationScheme = "None"
                })).WaitAsync(Timeout)).Success;
            async Task Exported(string path)
            {
                // Polls up to 40 times at 500 ms, about 20 s, before asserting.
                for (var i = 0; i < 40 && !paths.Contains(path); i++)
                    await Task.Delay(500);
                Assert.Contains(path, paths);
            }

            Assert.True(await Apply(true));
            // Applying the settings also writes them to otel-core.config in the module's data
            // folder.
            var config = File.ReadAllText(Path.Combine(_fx.DataFolder, "modules", ids.Module, "otel-core.config"));
            Assert.Contains("\"IsLoggingEnabled\":true", config);
            Assert.Contains(endpoint, config);
            // The logged error gives a log record, and starting and disposing a client activity on
            // the next line gives a trace.
            await LogError(terminal);
            (connector == "csv" ? _fx.Csv.StartClientActivity("tests") : _fx.Soap.StartClientActivity("tests"))!.Dispose();
            await Exported("/v1/logs");
            await Exported("/v1/traces");

            Assert.True(await Apply(false));
            await Task.Delay(4000); // what was logged before the switch is still sent
            // The count is taken after the pending exports have arrived; an error logged after the
            // switch must add no request in the next 4 s.
            var count = paths.Count;
            await LogError(terminal);
            await Task.Delay(4000);
            Assert.Equal(count, paths.Count);
        }
        finally
        {
            terminal.Stop();
            listener.Stop();
        }
    }
}
