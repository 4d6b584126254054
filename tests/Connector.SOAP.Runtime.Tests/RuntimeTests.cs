/*
 * Tests the SOAP connector against a local SOAP service that SoapStack starts along with the
 * connector, reaching the connector over IPC through WebServicesRpc. Tests parse the local
 * service's WSDL, store a parsed service with an authentication type, look method Ids up by name,
 * and call methods with name=value inputs, comparing outputs joined as PropertyName=Value text.
 * The last test goes through the data terminal and data sink: it writes inputs and a trigger,
 * expects the outputs with the acknowledgement, then polls the runtime log until the endpoint's
 * teardown appears.
 */
using System.Net;
using Alrenex.Talvivex.Common.IPC;
using Alrenex.Talvivex.Common.IPC.Client;
using Alrenex.Talvivex.Common.IPC.Contracts;
using Alrenex.Talvivex.Common.Logging;
using Alrenex.Talvivex.Connector.SOAP.IPC.Client;
using Alrenex.Talvivex.Connector.SOAP.IPC.Contracts;
using Xunit;
using Auth = Alrenex.Talvivex.Connector.SOAP.IPC.Contracts.WebService.AuthenticationType;

namespace Connector.SOAP.Runtime.Tests;

// The SOAP stand-in, the built runtime under mono and the SOAP service (SoapStack), on a temporary data folder.
public sealed class RuntimeFixture : IDisposable
{
    /// <summary>
    /// Base URL of the local SOAP service; the paths "/", "/basic/" and "/bearer/" serve
    /// Calculator.asmx for the unauthenticated, Basic and OAuth tests.
    /// </summary>
    public readonly string Url;
    public readonly WebServicesRpc WebServices;
    public readonly string DataFolder;
    readonly SoapStack _stack;
    readonly ClientTcpStream _channel;

    public RuntimeFixture()
    {
        var root = Directory.CreateTempSubdirectory("talvivex-soap-runtime").FullName;
        var data = Path.Combine(root, "data");
        File.WriteAllText(Path.Combine(AppContext.BaseDirectory, "appsettings.json"),
            $"{{\"Vendor\":\"Alrenex\",\"Product\":\"Talvivex\",\"LaunchAPI\":\"false\",\"DataFolder\":\"{data}\",\"SecretFolder\":\"{Path.Combine(root, "secret")}\"}}");
        _stack = new SoapStack(root, data);
        Url = _stack.StubUrl;
        _channel = new ClientTcpStream(0, "tests", CommonSOAP64.ConnectorServiceId, null, new ServiceEndpoints(data, new NullLogger()), new NullLogger(), 60000);
        _channel.Start();
        WebServices = new WebServicesRpc(_channel);
        DataFolder = data;
    }

    public void Dispose()
    {
        _channel.Stop();
        _stack.Dispose();
    }
}

public class RuntimeTests : IClassFixture<RuntimeFixture>
{
    readonly RuntimeFixture _fx;

    public RuntimeTests(RuntimeFixture fx) => _fx = fx;

    /// <summary>
    /// A 60-second ceiling per awaited call.
    /// </summary>
    static Task<T> Timed<T>(Task<T> task) => task.WaitAsync(TimeSpan.FromSeconds(60));

    /// <summary>
    /// Builds the WSDL URL as Url + path + "Calculator.asmx?wsdl", so path must begin and end with
    /// "/".
    /// </summary>
    Task<ParseWsdlResult> Parse(string path) => Timed(_fx.WebServices.ParseWsdl(_fx.Url + path + "Calculator.asmx?wsdl", null, false, false));

    // Stores the parsed stand-in service with the given authentication, as the web API does after a parse.
    async Task<WebService> Add(string path, Auth auth)
    {
        var ws = (await Parse(path)).WebServices.Single();
        // The name combines path and authentication, e.g. "/" with Auth.None gives "/None", so
        // services stored by different tests get different names.
        ws.Name = path + auth;
        ws.Authentication = auth;
        if (auth == Auth.OAuth)
            (ws.OauthAuthorizationUrl, ws.OauthClientId, ws.OauthClientSecret) = (_fx.Url + "/token", "client", "secret");
        return await Timed(_fx.WebServices.AddWebService(ws));
    }

    async Task<MethodCallResult> Call(WebService ws, string method, string user, string password, params string[] inputs)
    {
        var id = (await Timed(_fx.WebServices.GetWebServiceMethodsAsync(ws.Id))).Single(m => m.Name == method).Id;
        return await Timed(_fx.WebServices.CallMethod(ws.Id, id, user, password, false,
            inputs.Select(i => i.Split('=')).Select(p => new MethodParamValue { PropertyName = p[0], Value = p[1] }).ToList()));
    }

    /// <summary>
    /// Joins outputs with spaces; a simple result has an empty PropertyName, so Add's result prints
    /// as "=5".
    /// </summary>
    static string Outputs(MethodCallResult result) => string.Join(" ", result.OutputValues.Select(v => $"{v.PropertyName}={v.Value}"));

    [Fact] // the flattening rule: complex inputs become arg.Type.Prop, complex results .Type.Prop, plus a virtual Trigger
    public async Task Wsdl_parse_returns_services_methods_and_flattened_params()
    {
        var ws = (await Parse("/")).WebServices.Single();
        Assert.Equal(_fx.Url + "/Calculator.asmx", ws.ServiceUrl);
        Assert.Equal(new[] { "Add", "Concat", "GetAreaOfRectangle", "ScaleRectangle", "ScaleShape", "Split" }, ws.Methods.Select(m => m.Name).Order());
        var scale = ws.Methods.Single(m => m.Name == "ScaleRectangle").Params;
        // Complex inputs flatten as argument.Type.Property and complex results as .Type.Property.
        // The last entry, with an empty name, is the input the following line checks as virtual.
        Assert.Equal(new[] { "rect.Rectangle.Width:In", "rect.Rectangle.Height:In", "factor:In", ".Rectangle.Width:Result", ".Rectangle.Height:Result", ":In" },
            scale.Select(p => $"{p.PropertyName}:{p.Direction}"));
        Assert.True(scale.Last().IsVirtual);
    }

    [Fact]
    public async Task Wsdl_parse_of_an_unreachable_url_fails()
    {
        // Nothing is expected to listen on loopback port 1, so the parse must report a nonzero
        // code.
        var result = await Timed(_fx.WebServices.ParseWsdl("http://127.0.0.1:1/Calculator.asmx?wsdl", null, false, false));
        Assert.NotEqual(0, result.ResultCode);
    }

    [Fact] // the conversion rule: string inputs are converted to the parameter types
    public async Task Test_call_converts_inputs_and_returns_outputs()
    {
        var ws = await Add("/", Auth.None);
        Assert.Equal("=5", Outputs(await Call(ws, "Add", null, null, "a=2", "b=3")));
        Assert.Equal("=7", Outputs(await Call(ws, "GetAreaOfRectangle", null, null, "rect.Rectangle.Width=3.5", "rect.Rectangle.Height=2")));
        Assert.Equal(".Rectangle.Width=6 .Rectangle.Height=4", Outputs(await Call(ws, "ScaleRectangle", null, null, "rect.Rectangle.Width=3", "rect.Rectangle.Height=2", "factor=2")));
        // "two" cannot be converted to Add's parameter type, so the call returns -1 instead of
        // outputs.
        Assert.Equal(-1, (await Call(ws, "Add", null, null, "a=two", "b=3")).ResultCode);
    }

    [Fact] // absent inputs and outputs: out strings, a null out, an unset complex input, a null nested result, an unset optional field
    public async Task Test_call_passes_absent_inputs_and_outputs_as_null()
    {
        var ws = await Add("/", Auth.None);
        Assert.Equal("tail=b,c =a", Outputs(await Call(ws, "Split", null, null, "text=a,b,c", "separator=,")));
        // When the separator is not found, the out parameter tail comes back empty and the result
        // holds the whole text.
        Assert.Equal("tail= =abc", Outputs(await Call(ws, "Split", null, null, "text=abc", "separator=,")));
        // With no inputs, the unset Shape gives a result whose Specified flags are False and whose
        // Scale is 0.
        Assert.Equal(".Shape.UnitSpecified=False .Shape.Scale=0 .Shape.ScaleSpecified=False", Outputs(await Call(ws, "ScaleShape", null, null)));
        // Without a Scale the rectangle keeps its size; a Scale sent as 0 would zero it.
        Assert.StartsWith(".Shape.Rect.Width=3 .Shape.Rect.Height=2 ", Outputs(await Call(ws, "ScaleShape", null, null, "shape.Shape.Rect.Width=3", "shape.Shape.Rect.Height=2")));
    }

    [Fact] // with Basic (right and wrong password) and OAuth client credentials (token from the stand-in)
    public async Task Test_call_authenticates_with_basic_and_oauth()
    {
        var basic = await Add("/basic/", Auth.Basic);
        Assert.Equal("=5", Outputs(await Call(basic, "Add", "user", "password", "a=2", "b=3")));
        // A wrong Basic password makes the call fail with -1.
        Assert.Equal(-1, (await Call(basic, "Add", "user", "wrong", "a=2", "b=3")).ResultCode);
        Assert.Equal("=9", Outputs(await Call(await Add("/bearer/", Auth.OAuth), "Add", null, null, "a=4", "b=5")));
    }

    // The platform's side of a receive: the acknowledgement of a written transaction, with the values that came back.
    class SinkClient : IDataSinkClient
    {
        /// <summary>
        /// TrySetResult keeps only the first acknowledgement; any later one is dropped instead of
        /// throwing.
        /// </summary>
        public readonly TaskCompletionSource<(int Code, List<DataValue> Values)> Ack = new();
        public void OnChannelConnected(IChannel channel) { }
        public void OnChannelDisconnected(IChannel channel) { }
        public void KeepAlive() { }
        public Task AckWriteTransaction(uint transactionId, int resultCode) => Task.FromResult(Ack.TrySetResult((resultCode, null)));
        public Task AckWriteTransactionWithValues(uint transactionId, int resultCode, List<DataValue> values) => Task.FromResult(Ack.TrySetResult((resultCode, values)));
        public Task NackWriteTransaction(uint transactionId, int resultCode) => Task.FromResult(Ack.TrySetResult((resultCode, null)));
    }

    [Fact] // with stored Basic credentials: written inputs become a call through a runtime endpoint, the outputs come with the ack
    public async Task Data_sink_calls_the_method_and_acknowledges_with_its_outputs()
    {
        var ws = (await Parse("/basic/")).WebServices.Single();
        (ws.Name, ws.Authentication, ws.Username, ws.Password, ws.StoreCredentials) = ("J13", Auth.Basic, "user", "password", true);
        ws = await Timed(_fx.WebServices.AddWebService(ws));
        var methodId = (await Timed(_fx.WebServices.GetWebServiceMethodsAsync(ws.Id))).Single(m => m.Name == "GetAreaOfRectangle").Id;
        var channels = new ClientChannelFactory(new ServiceEndpoints(_fx.DataFolder, new NullLogger()));
        var terminal = new DataTerminalRpc("tests", channels, CommonSOAP64.ConnectorServiceId, IPAddress.Loopback, null, new NullLogger());
        // Requesting tags for the method's Id returns the method as a topic whose data points are
        // named after its parameters, such as Width, Height, Trigger and Result.
        var topic = (await Timed(terminal.GetTagsAsync(new List<int> { methodId }))).DataTopics.Single();

        var client = new SinkClient();
        var sink = new DataSinkRpc("tests", CommonSOAP64.ConnectorServiceId, IPAddress.Loopback, channels, client, new NullLogger());
        sink.Start();
        var begin = await Timed(sink.BeginReceive(1, "tests", null, new List<DataTopic> { topic }));
        Assert.True(begin.DataSinkEstablished);
        // Keys each sink Id by its source point's name, so values can be written by parameter
        // name.
        var sinkIds = begin.GenericMappings.ToDictionary(m => topic.DataPoints.Single(p => p.Id == m.SourceId).Name, m => m.SinkId);
        // Writing Width 3.5 and Height 2.0 together with Trigger true makes the connector call
        // GetAreaOfRectangle; 3.5 × 2.0 gives the 7.0 expected below.
        sink.OnDataChange(1, 1, DateTime.UtcNow, new List<DataValue> { new(sinkIds["Width"], 3.5, DateTime.UtcNow.Ticks, 0),
            new(sinkIds["Height"], 2.0, DateTime.UtcNow.Ticks, 0), new(sinkIds["Trigger"], true, DateTime.UtcNow.Ticks, 0) });
        var ack = await Timed(client.Ack.Task);
        Assert.Equal(0, ack.Code);
        // The call's result is carried in the acknowledgement's values under the sink Id mapped to
        // Result.
        Assert.Equal(7.0, Assert.Single(ack.Values, v => v.valueId == sinkIds["Result"]).GetDecodedValue());
        sink.EndReceive(1, new List<int> { methodId });
        // Ending the receive destroys the runtime endpoint, which the runtime logs.
        string RuntimeLog() => string.Concat(Directory.GetFiles(Path.Combine(_fx.DataFolder, "modules", CommonSOAP64.ModuleName, "logs"), "SOAP Connector Runtime*")
            .Select(f => new StreamReader(new FileStream(f, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)).ReadToEnd()));
        // Polls at most 100 times, 100 ms apart (about 10 seconds), for "destroyed" to appear in
        // the runtime log.
        for (var i = 0; i < 100 && !RuntimeLog().Contains("destroyed"); i++)
            await Task.Delay(100);
        sink.Stop();
        Assert.Contains("destroyed", RuntimeLog());
    }
}
