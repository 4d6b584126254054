/*
 * Runs the SOAP connector service in this process on a temporary data folder, with FakeRuntime
 * registered under the runtime's service id, and drives it over IPC: web service and method
 * management, the data terminal, data sinks, and project download and upload. The fixture writes
 * appsettings.json, builds the settings and secure store, and calls Initialize. It then starts the
 * fake runtime server, starts the service, and opens one client channel. All tests in the class
 * share that one service, its store and the channel, so each test picks out its own web service by
 * id. The project test's replacing upload clears whatever other tests stored.
 */
using System.Net;
using Alrenex.Talvivex.Common.IPC;
using Alrenex.Talvivex.Common.IPC.Client;
using Alrenex.Talvivex.Common.IPC.Contracts;
using Alrenex.Talvivex.Common.IPC.Contracts.ProjectRequests;
using Alrenex.Talvivex.Common.IPC.Server;
using Alrenex.Talvivex.Common.Logging;
using Alrenex.Talvivex.Common.ServiceHost;
using Alrenex.Talvivex.Connector.SOAP.IPC.Client;
using Alrenex.Talvivex.Connector.SOAP.IPC.Contracts;
using Alrenex.Talvivex.Connector.SOAP.IPC.Contracts.RuntimeWebServiceRequests;
using Xunit;

namespace Connector.SOAP.Tests;

// Starts the real SOAP connector service (028) in this process on a temporary data folder; the
// tests talk to it over its IPC, as the platform and the web API do.
public sealed class SoapServiceFixture : IDisposable
{
    /// <summary>
    /// Resolves services through the same ServiceEndpoints folder the service and fake runtime
    /// publish to. Tests use it for extra channels and for data terminal and data sink clients.
    /// </summary>
    public readonly ClientChannelFactory Channels;
    /// <summary>
    /// The single started channel to the connector service that the RPC wrappers and Call use by
    /// default.
    /// </summary>
    public readonly ClientTcpStream Channel;
    /// <summary>
    /// Temporary root holding the data and secret folders; Dispose deletes it.
    /// </summary>
    readonly string _root;
    readonly Alrenex.Talvivex.Connector.SOAP.Core.Service _service;
    /// <summary>
    /// Registered under the runtime's service id, so the service reaches it exactly as it would
    /// reach the real runtime.
    /// </summary>
    readonly ServerTcpStream _runtime;

    // Stands in for the SOAP runtime (035, net48 under mono): creates endpoints, answers test calls with success, ignores the rest.
    class FakeRuntime : ITargetDispatchConcurrent
    {
        /// <summary>
        /// Connection events need no state here, so both handlers finish at once.
        /// </summary>
        public Task OnChannelConnected(IChannel channel) => Task.CompletedTask;
        public Task OnChannelDisconnected(IChannel channel) => Task.CompletedTask;
        /// <summary>
        /// Replies reuse the incoming route, so the service's pending request for that route
        /// completes. Any other operation gets no reply here.
        /// </summary>
        public Task DispatchToTarget(IChannel channel, RpcRoute route, byte[] payload)
        {
            // A new Guid for every create, so each endpoint the service asks for gets a distinct
            // id.
            if (route.OperationId == CommonSOAP.OpIdRuntimeCreateEndpoint)
                channel.Send(route, Serializer.Serialize(new CreateEndpointResponse { Result = new CreateSoapEndpointResult { EndpointId = Guid.NewGuid() } }));
            // An empty result is enough for the OAuth test, which expects ResultCode 0 from
            // CallMethod.
            if (route.OperationId == CommonSOAP.OpIdRuntimeCallWebServiceMethod)
                channel.Send(route, Serializer.Serialize(new CallWebServiceMethodResponse { Result = new MethodCallResult() }));
            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// Order matters: settings read appsettings.json, so it is written first. The runtime server
    /// starts after Initialize and before Start, the same order SoapStack uses for the real
    /// runtime. The channel opens last, once the service is running.
    /// </summary>
    public SoapServiceFixture()
    {
        // A unique temporary folder per fixture, so runs never share data or secrets.
        var root = _root = Directory.CreateTempSubdirectory("talvivex-soap").FullName;
        var dataFolder = Path.Combine(root, "data");
        // ServiceSettings reads appsettings.json beside the ServiceHost assembly.
        File.WriteAllText(Path.Combine(AppContext.BaseDirectory, "appsettings.json"),
            $"{{\"Vendor\":\"Alrenex\",\"Product\":\"Talvivex\",\"LaunchAPI\":\"false\",\"DataFolder\":\"{dataFolder}\",\"SecretFolder\":\"{Path.Combine(root, "secret")}\"}}");
        // Built only after appsettings.json exists, so the settings pick up the temporary data and
        // secret folders.
        var settings = new ServiceSettings(null, CommonSOAP64.ModuleName, CommonSOAP64.ShortModuleName, CommonSOAP64.DefaultPodServicePort, CommonSOAP64.DefaultPodStatusServicePort, false);
        var store = new Alrenex.Talvivex.Common.DataProtection.SecureStore(settings.SecretFolder, settings.ModuleParentFolder, settings.ModuleName, "tests");
        _service = new Alrenex.Talvivex.Connector.SOAP.Core.Service(store, settings);
        _service.Initialize();
        var endpoints = new ServiceEndpoints(dataFolder, new NullLogger());
        // Publishes into the same data folder the service reads, which is how the service finds
        // this runtime.
        _runtime = new ServerTcpStream(endpoints, CommonSOAP64.ConnectorRuntimeServiceId, "runtime", 0, new FakeRuntime(), new NullLogger());
        _runtime.Start();
        _service.Start();
        Channels = new ClientChannelFactory(endpoints);
        // Cast to reach Start, since the channel does not connect until started.
        Channel = (ClientTcpStream)Channels.CreateChannel("tests", CommonSOAP64.ConnectorServiceId, null, null, new NullLogger());
        Channel.Start();
    }

    public void Dispose()
    {
        // Teardown runs in reverse of setup: client, service, then runtime. An IOException from a
        // file still in use is swallowed, so a locked file does not fail the run.
        Channel.Stop();
        _service.Stop();
        _runtime.Stop();
        try { Directory.Delete(_root, true); } catch (IOException) { }
    }
}

public class SoapServiceTests : IClassFixture<SoapServiceFixture>
{
    readonly SoapServiceFixture _fx;
    /// <summary>
    /// Both wrappers send over the shared channel, so every test talks to the same service
    /// instance.
    /// </summary>
    readonly WebServicesRpc _webServices;
    readonly MethodsRpc _methods;

    public SoapServiceTests(SoapServiceFixture fx)
    {
        _fx = fx;
        _webServices = new WebServicesRpc(fx.Channel);
        _methods = new MethodsRpc(fx.Channel);
    }

    /// <summary>
    /// WaitAsync throws TimeoutException after 30 s, so a request that never gets a reply fails the
    /// test instead of hanging it. The underlying request is not cancelled.
    /// </summary>
    static async Task<T> Timed<T>(Task<T> task) => await task.WaitAsync(TimeSpan.FromSeconds(30));

    // A web service with one method "Add" (inputs a, b; unnamed result), as a WSDL parse stores it.
    Task<WebService> AddCalculator(string name, WebService.AuthenticationType auth = WebService.AuthenticationType.None) => Timed(_webServices.AddWebService(new WebService
    {
        Name = name, ServiceUrl = "http://127.0.0.1:1/calc", BindingName = "CalcSoap",
        Authentication = auth, OauthAuthorizationUrl = "http://127.0.0.1:1/token", OauthClientId = "client",
        WsdlParts = new() { new WsdlPart { Url = "http://127.0.0.1:1/calc?wsdl", Content = "<definitions/>" } },
        Methods = new() { new Method { Name = "Add", MethodName = "Add", Direction = Method.DirectionType.Function, Params = new() {
            new MethodParam { Name = "a", PropertyName = "a", TypeName = "System.Int32", Direction = MethodParam.DirectionType.In },
            new MethodParam { Name = "b", PropertyName = "b", TypeName = "System.Int32", Direction = MethodParam.DirectionType.In },
            new MethodParam { Name = null, PropertyName = "", TypeName = "System.Int32", Direction = MethodParam.DirectionType.Result } } } }
    }));

    /// <summary>
    /// Sends a raw project operation to the project target and returns the reply bytes for the
    /// caller to deserialize. The optional channel lets the restore-blocking check use a second
    /// connection.
    /// </summary>
    Task<byte[]> Call<T>(ushort op, T request, IChannel channel = null) =>
        Timed((channel ?? _fx.Channel).SendAndReceiveAsync(Alrenex.Talvivex.Common.IPC.Contracts.Common.TargetIdProject, op, Serializer.Serialize(request)));

    /// <summary>
    /// A new data terminal client per call, resolved through the shared channel factory.
    /// </summary>
    DataTerminalRpc Terminal() => new DataTerminalRpc("tests", _fx.Channels, CommonSOAP64.ConnectorServiceId, IPAddress.Loopback, null, new NullLogger());

    [Fact] // the clone naming rule
    public async Task Methods_are_listed_added_renamed_cloned_and_removed_over_ipc()
    {
        var ws = await AddCalculator("J11");
        var add = (await Timed(_methods.GetMethods())).Single(m => m.WebServiceId == ws.Id);
        Assert.Equal(3, (await Timed(_methods.GetMethodById(add.Id))).Params.Count);

        // Only WebServiceId is set, so the service picks the name, and the test expects it to
        // begin with "Topic".
        var added = await Timed(_methods.AddMethod(new Method { WebServiceId = ws.Id }));
        Assert.StartsWith("Topic", added.Name);
        added.Name = "Sum";
        Assert.Equal("Sum", (await Timed(_methods.UpdateMethod(added))).Name);

        // Cloning the clone yields "Add Copy (1)", not "Add Copy Copy": a second clone of "Add"
        // gets a numbered suffix on the first copy's name. The clone also carries over all three
        // params.
        var copy = await Timed(_methods.CloneMethod(add.Id));
        var copy1 = await Timed(_methods.CloneMethod(copy.Id));
        Assert.Equal(new[] { "Add Copy", "Add Copy (1)" }, new[] { copy.Name, copy1.Name });
        Assert.Equal(3, (await Timed(_methods.GetMethodById(copy1.Id))).Params.Count);

        // RemoveMethod reports true, and the same id then looks up as null.
        Assert.True(await Timed(_methods.RemoveMethod(copy.Id)));
        Assert.Null(await Timed(_methods.GetMethodById(copy.Id)));
    }

    [Fact] // stored without a client secret: a test call, and two receives that share its proxy
    public async Task An_OAuth_web_service_without_a_client_secret_is_called_and_received_on()
    {
        // OAuth is set without any client secret. CallMethod with null arguments must still return
        // ResultCode 0.
        var ws = await AddCalculator("NoSecret", WebService.AuthenticationType.OAuth);
        var methodId = (await Timed(_webServices.GetWebServiceMethodsAsync(ws.Id))).Single().Id;
        Assert.Equal(0, (await Timed(_webServices.CallMethod(ws.Id, methodId, null, null, false, new()))).ResultCode);

        // GetTagsAsync returns the method as a topic with its data points, which is the shape
        // BeginReceive takes.
        var topic = (await Timed(Terminal().GetTagsAsync(new List<int> { methodId }))).DataTopics.Single();
        var sink = new DataSinkRpc("tests", CommonSOAP64.ConnectorServiceId, IPAddress.Loopback, _fx.Channels, null, new NullLogger());
        sink.Start();
        // Sessions 3 and 4 subscribe to the same topic, and both must be established. Both are
        // ended before the sink stops.
        Assert.True((await Timed(sink.BeginReceive(3, "tests", null, new List<DataTopic> { topic }))).DataSinkEstablished);
        Assert.True((await Timed(sink.BeginReceive(4, "tests", null, new List<DataTopic> { topic }))).DataSinkEstablished);
        sink.EndReceive(3, new List<int>());
        sink.EndReceive(4, new List<int>());
        sink.Stop();
    }

    [Fact]
    public async Task Removing_a_web_service_deletes_its_methods_and_params()
    {
        var ws = await AddCalculator("Cascade");
        Assert.Single(await Timed(_webServices.GetWebServiceMethodsAsync(ws.Id)));
        // Only the web service is removed; the next assertion checks its methods went with it.
        Assert.True(await Timed(_webServices.RemoveWebService(ws.Id)));
        Assert.DoesNotContain(await Timed(_methods.GetMethods()), m => m.WebServiceId == ws.Id);
    }

    [Fact]
    public async Task Data_terminal_lists_methods_as_topics_with_tags_and_validates_them()
    {
        var ws = await AddCalculator("J12");
        var id = (await Timed(_webServices.GetWebServiceMethodsAsync(ws.Id))).Single().Id;
        var terminal = Terminal();

        // Each method is listed as a topic whose id and name are the method's.
        Assert.Contains((await Timed(terminal.GetTopicsAsync(DataTopicAccessFilterType.None))).DataTopics, t => t.Id == id && t.Name == "Add");
        Assert.True(await Timed(terminal.GetTopicCountAsync(DataTopicAccessFilterType.None)) >= 1);
        var tags = (await Timed(terminal.GetTagsAsync(new List<int> { id }))).DataTopics.Single().DataPoints;
        // The unnamed result param becomes the "Result" output tag, after the two inputs a and b.
        Assert.Equal(new[] { "a:Input", "b:Input", "Result:Output" }, tags.Select(p => $"{p.Name}:{p.Direction}"));
        // The second id matches no method, so exactly one of the two topics fails validation.
        var validation = await Timed(terminal.ValidateTopicsAsync(null, DataTopic.AccessType.ReadWrite, new List<SubscriptionTopic> { new SubscriptionTopic { TopicId = id }, new SubscriptionTopic { TopicId = 99999 } }));
        Assert.Equal(1, validation.ErrorCount);
    }

    [Fact] // no project is restored while a receive is active
    public async Task Project_download_and_upload_restore_web_services_and_methods()
    {
        var ws = await AddCalculator("J14");
        var methodId = (await Timed(_webServices.GetWebServiceMethodsAsync(ws.Id))).Single().Id;
        // Kept for the two binary uploads later: the restore, and the one refused while a receive
        // is open.
        var binary = Serializer.Deserialize<DownloadProjectResponse>(await Call(1, new DownloadProjectRequest())).Content;
        // The JSON, encrypted with the password, comes wrapped in a ModuleProject that goes back as it came.
        var json = Serializer.Deserialize<DownloadProjectFormatResponse>(await Call(3, new DownloadProjectFormatRequest
        {
            FormatVersion = "2", TopicIdFilter = new() { methodId }, EncryptionOption = ProjectFormatTypes.EncryptionOptionType.PasswordEncryption, EncryptionPassword = "secret-1", NetworkHostOption = ProjectFormatTypes.NetworkHostOptionType.Retain
        })).Content;
        // With password encryption, the method name "Add" must not appear anywhere in the decoded
        // content.
        Assert.DoesNotContain("\"Add\"", System.Text.Encoding.UTF8.GetString(Serializer.Deserialize<ModuleProject>(json).Content));
        // Converted to the local host, the service URL keeps its port.
        Assert.Contains("\"http://127.0.0.1:1/calc\"", System.Text.Encoding.UTF8.GetString(Serializer.Deserialize<ModuleProject>(Serializer.Deserialize<DownloadProjectFormatResponse>(await Call(3, new DownloadProjectFormatRequest
        {
            FormatVersion = "2", EncryptionOption = ProjectFormatTypes.EncryptionOptionType.NoEncryption, NetworkHostOption = ProjectFormatTypes.NetworkHostOptionType.ConvertToLocalHost
        })).Content).Content));

        // Removed first, so the binary upload has something to restore: the method "Add" must
        // reappear under the same web service id.
        await Timed(_webServices.RemoveWebService(ws.Id));
        Assert.Equal(0, Serializer.Deserialize<UploadProjectResponse>(await Call(2, new UploadProjectRequest { Content = binary })).Result.ResultCode);
        Assert.Contains(await Timed(_methods.GetMethods()), m => m.WebServiceId == ws.Id && m.Name == "Add");

        // ReplaceExisting with the matching password. The test then expects exactly one web
        // service, the one from the project.
        var replaced = Serializer.Deserialize<UploadProjectFormatResponse>(await Call(4, new UploadProjectFormatRequest { Content = json, ReplaceExisting = true, DecryptionPassword = "secret-1" }));
        Assert.Equal(0, replaced.Result.ResultCode);
        var restored = (await Timed(_webServices.GetWebServices())).Single();
        var restoredMethod = (await Timed(_webServices.GetWebServiceMethodsAsync(restored.Id))).Single();
        Assert.Equal("Add", restoredMethod.Name);

        // An open receive session blocks every restore: the service refuses with no reply and drops the connection.
        var sink = new DataSinkRpc("tests", CommonSOAP64.ConnectorServiceId, IPAddress.Loopback, _fx.Channels, null, new NullLogger());
        // The sink must be started before BeginReceive. It is ended and stopped in finally, so
        // later tests can restore projects again.
        sink.Start();
        try
        {
            var topic = (await Timed(Terminal().GetTagsAsync(new List<int> { restoredMethod.Id }))).DataTopics.Single();
            Assert.NotNull(await Timed(sink.BeginReceive(1, "tests", null, new List<DataTopic> { topic })));
            // The upload goes over a separate channel because the service drops the connection it
            // refuses on. This keeps the shared Channel usable for the other tests.
            var other = _fx.Channels.CreateChannel("other", CommonSOAP64.ConnectorServiceId, null, null, new NullLogger());
            other.Start();
            // The dropped connection must surface as OperationCanceledException within Timed's 30
            // s. A TimeoutException from WaitAsync is not one, so a silent hang would also fail
            // here.
            await Assert.ThrowsAnyAsync<OperationCanceledException>(() => Call(2, new UploadProjectRequest { Content = binary }, other));
            other.Stop();
            // Still one web service, so the refused upload changed nothing.
            Assert.Single(await Timed(_webServices.GetWebServices()));
        }
        finally
        {
            sink.EndReceive(1, new List<int>());
            sink.Stop();
        }
    }
}
