/*
 * Runs the SOAP stack and the web API host in this process and tests the REST API over loopback
 * HTTP. It covers WSDL parsing, web service and method management, a method call carried through
 * the runtime to the SOAP server, and Basic sign-in rules. The fixture writes appsettings.json,
 * creates the static folder and user store, and starts SoapStack. It then runs ApiHost on a
 * background thread and polls ServiceEndpoints for the API's URL. All tests share this one stack
 * and the data it stores.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json.Nodes;
using Alrenex.Talvivex.Common.Identity;
using Alrenex.Talvivex.Common.IPC;
using Alrenex.Talvivex.Common.Logging;
using Alrenex.Talvivex.Connector.SOAP.IPC.Contracts;
using Alrenex.Talvivex.Connector.SOAP.WebApi;
using Connector.SOAP.Runtime.Tests;
using Xunit;

namespace Connector.SOAP.WebApi.Tests;

// The SOAP stand-in, the built runtime under mono, the SOAP service (028) and the web API (026, ApiHost.Run)
// in this process, on a temporary data folder; requests go to the API over loopback.
public sealed class WebApiFixture : IDisposable
{
    public readonly string StubUrl;
    /// <summary>
    /// 90 s per request, since calls pass through the API, the service, the runtime and the SOAP
    /// server.
    /// </summary>
    public readonly HttpClient Http = new() { Timeout = TimeSpan.FromSeconds(90) };
    /// <summary>
    /// Used by the sign-in test to add users and to switch user access control on and off.
    /// </summary>
    public readonly IIdentityService Identity;
    readonly SoapStack _stack;
    readonly string _root;

    public WebApiFixture()
    {
        var root = _root = Directory.CreateTempSubdirectory("talvivex-soap-webapi").FullName;
        var (data, secret) = (Path.Combine(root, "data"), Path.Combine(root, "secret"));

        // ServiceSettings and HostSettings both read appsettings.json beside their assemblies (here);
        // the API serves its admin pages from "static" beside it.
        File.WriteAllText(Path.Combine(AppContext.BaseDirectory, "appsettings.json"),
            $"{{\"Vendor\":\"Alrenex\",\"Product\":\"Talvivex\",\"LaunchAPI\":\"false\",\"DataFolder\":\"{data}\",\"SecretFolder\":\"{secret}\"}}");
        Directory.CreateDirectory(Path.Combine(AppContext.BaseDirectory, "static"));
        // The platform creates the user store that the API opens read-only.
        Identity = IdentityService.Create(secret, Directory.CreateDirectory(Path.Combine(secret, "Core", "uac")).FullName, false);

        _stack = new SoapStack(root, data);
        StubUrl = _stack.StubUrl;
        var endpoints = new ServiceEndpoints(data, new NullLogger());

        // Run blocks, so it gets its own thread. Marking it background lets the test process exit
        // without stopping the host.
        new Thread(() => new ApiHost().Run(Array.Empty<string>())) { IsBackground = true }.Start();
        string api = null;
        // Polls up to 150 times, 200 ms apart, so about 30 s. If the URL never appears, api stays
        // null and the Uri below is relative, which throws and fails the fixture.
        for (var i = 0; i < 150 && (api = endpoints.GetApiServiceUrl(CommonSOAP64.ConnectorWebServiceId)) == null; i++)
            Thread.Sleep(200);
        // The trailing slash makes relative paths such as "webservices/1" append after "v2/"
        // instead of replacing it.
        Http.BaseAddress = new Uri(api + "/api/v2/");
    }

    public void Dispose()
    {
        // SoapStack is disposed first, so nothing still holds files when the temporary root is
        // deleted.
        _stack.Dispose();
        try { Directory.Delete(_root, true); } catch (IOException) { }
    }
}

public class WebApiTests : IClassFixture<WebApiFixture>
{
    readonly WebApiFixture _fx;

    public WebApiTests(WebApiFixture fx) => _fx = fx;

    /// <summary>
    /// The user string is passed as "name:password" and Base64-encoded into a Basic header. An
    /// empty response body comes back as a null node.
    /// </summary>
    async Task<(HttpStatusCode Status, JsonNode Body)> Send(HttpMethod method, string path, object body = null, string user = null)
    {
        var request = new HttpRequestMessage(method, path) { Content = body == null ? null : JsonContent.Create(body) };
        if (user != null)
            request.Headers.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(user)));
        using var response = await _fx.Http.SendAsync(request);
        var text = await response.Content.ReadAsStringAsync();
        return (response.StatusCode, text.Length == 0 ? null : JsonNode.Parse(text));
    }

    /// <summary>
    /// Asserts 200 before returning the body. A null result therefore means a 200 with an empty
    /// body, not an error status.
    /// </summary>
    async Task<JsonNode> Ok(HttpMethod method, string path, object body = null)
    {
        var (status, json) = await Send(method, path, body);
        Assert.Equal(HttpStatusCode.OK, status);
        return json;
    }

    // Parses the stand-in's WSDL and stores its one service under the given name, as a user does.
    async Task<(JsonNode Parsed, int Id)> AddCalculator(string name, bool acceptAnyCertificate = false)
    {
        // The WSDL URL is built from the SOAP server's base URL, so parsing fetches it over
        // loopback.
        var parsed = await Ok(HttpMethod.Post, "webservices/wsdl", new { wsdlUrl = _fx.StubUrl + "/Calculator.asmx?wsdl" });
        var ws = parsed["webServices"]![0]!;
        ws["name"] = name;
        ws["authentication"] = "basic";
        (ws["username"], ws["password"], ws["storeCredentials"], ws["acceptAnyCertificate"]) = ("user", "password", true, acceptAnyCertificate);
        var added = await Ok(HttpMethod.Post, "webservices", ws);
        // A refused add returns 200 with no body, which maps to Id 0.
        return (parsed, added == null ? 0 : (int)added["id"]!);
    }

    static string[] Names(JsonNode list) => list!.AsArray().Select(n => (string)n!["name"]!).ToArray();

    [Fact] // parse, add with methods, list, get (secrets masked), update, clone, delete; AcceptAnyCertificate is refused
    public async Task Web_services_are_parsed_stored_and_managed()
    {
        var (parsed, id) = await AddCalculator("J8");
        Assert.Equal(0, (int)parsed["resultCode"]!);
        Assert.Equal(new[] { "Add", "Concat", "GetAreaOfRectangle", "ScaleRectangle", "ScaleShape", "Split" }, Names(await Ok(HttpMethod.Get, $"webservices/{id}/methods")).Order());
        Assert.Contains("J8", Names(await Ok(HttpMethod.Get, "webservices")));
        var ws = await Ok(HttpMethod.Get, $"webservices/{id}");
        // The stored password is masked as "*" on read, while the username comes back as stored.
        Assert.Equal(("user", "*"), ((string)ws["username"], (string)ws["password"]));

        ws["name"] = "J8b";
        Assert.Equal("J8b", (string)(await Ok(HttpMethod.Patch, $"webservices/{id}", ws))["name"]);
        // A POST to an existing web service's path clones it, and the clone's name gets " Copy"
        // appended.
        var copy = await Ok(HttpMethod.Post, $"webservices/{id}");
        Assert.Equal("J8b Copy", (string)copy["name"]);
        Assert.True((bool)(await Ok(HttpMethod.Delete, $"webservices/{copy["id"]}")));
        Assert.DoesNotContain("J8b Copy", Names(await Ok(HttpMethod.Get, "webservices")));

        // Asking to accept any certificate is refused, so no id comes back.
        Assert.Equal(0, (await AddCalculator("Insecure", true)).Id);
    }

    [Fact]
    public async Task A_method_is_called_with_inputs_and_returns_outputs()
    {
        var id = (await AddCalculator("J10")).Id;
        var methods = (await Ok(HttpMethod.Get, $"webservices/{id}/methods")).AsArray();
        var scale = methods.Single(m => (string)m!["name"] == "ScaleRectangle")!["id"];
        // Width 3 and height 2 scaled by factor 2 must come back as 6 and 4 in the output values.
        var result = await Ok(HttpMethod.Post, $"webservices/{id}/methods/{scale}/call", new { paramValues = new[] {
            new { propertyName = "rect.Rectangle.Width", value = "3" }, new { propertyName = "rect.Rectangle.Height", value = "2" }, new { propertyName = "factor", value = "2" } } });
        Assert.Equal(".Rectangle.Width=6 .Rectangle.Height=4", string.Join(" ", result["outputValues"]!.AsArray().Select(v => $"{v!["propertyName"]}={v["value"]}")));
    }

    [Fact] // list, add (named TopicN), get, rename, clone, delete
    public async Task Methods_are_listed_added_renamed_cloned_and_deleted()
    {
        var id = (await AddCalculator("J11")).Id;
        var add = (await Ok(HttpMethod.Get, "methods")).AsArray().Single(m => (int)m!["webServiceId"] == id && (string)m["name"] == "Add")!;
        Assert.Equal(4, (await Ok(HttpMethod.Get, $"methods/{add["id"]}"))["methodParams"]!.AsArray().Count);

        // The posted name "ignored" is replaced by a generated name starting with "Topic".
        var added = await Ok(HttpMethod.Post, "methods", new { name = "ignored", access = "function", webServiceId = id });
        Assert.StartsWith("Topic", (string)added["name"]);
        Assert.Equal("Sum", (string)(await Ok(HttpMethod.Patch, $"methods/{added["id"]}", new { name = "Sum", access = "function" }))["name"]);

        var copy = await Ok(HttpMethod.Post, $"methods/{add["id"]}");
        Assert.Equal("Add Copy", (string)copy["name"]);
        Assert.True((bool)(await Ok(HttpMethod.Delete, $"methods/{copy["id"]}")));
        // A deleted method still answers 200, with an empty body.
        Assert.Null(await Ok(HttpMethod.Get, $"methods/{copy["id"]}"));
    }

    [Fact] // anonymous Admin while user access control is off; Basic when on, Admin/Architect only
    public async Task Sign_in_rules_apply_to_every_request()
    {
        // Access control is still off here, so the anonymous request succeeds.
        Assert.Equal(HttpStatusCode.OK, (await Send(HttpMethod.Get, "methods")).Status);
        foreach (var (name, role) in new[] { ("ada", User.UserRoleAdmin), ("archie", User.UserRoleArchitect), ("otto", User.UserRoleOperator) })
            await _fx.Identity.CreateUser(new User(name, "password1", role, User.ProviderType.Basic));
        await _fx.Identity.SetIsEnabled(true);
        try
        {
            var statuses = new List<HttpStatusCode>();
            // In order: anonymous gets 401, admin and architect get 200, operator gets 403, and a
            // wrong password gets 401.
            foreach (var user in new[] { null, "ada:password1", "archie:password1", "otto:password1", "ada:wrong" })
                statuses.Add((await Send(HttpMethod.Get, "webservices", null, user)).Status);
            Assert.Equal(new[] { HttpStatusCode.Unauthorized, HttpStatusCode.OK, HttpStatusCode.OK, HttpStatusCode.Forbidden, HttpStatusCode.Unauthorized }, statuses);
        }
        finally
        {
            // Switched off in finally so the other tests keep running anonymously.
            await _fx.Identity.SetIsEnabled(false);
        }
    }
}
