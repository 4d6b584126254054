/*
 * Runs the CSV connector service and its web API in-process and tests the web API over loopback
 * HTTP. The fixture writes the shared appsettings.json, creates a user store with one user per
 * role, starts the service, then builds and starts the web host without blocking. Tests send JSON
 * through Send, which fails on any non-success status, and cover topics, export and import,
 * settings, storage, and sign-in under user access control. Every test shares the one fixture, so
 * state such as user access control is restored after use.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text;
using Alrenex.Talvivex.Common.ApiHost;
using Alrenex.Talvivex.Common.Identity;
using Alrenex.Talvivex.Common.IPC.Contracts;
using Alrenex.Talvivex.Common.ServiceHost;
using Alrenex.Talvivex.Connector.CSV.IPC.Contracts;
using Alrenex.Talvivex.Connector.CSV.WebApi;
using Alrenex.Talvivex.Connector.CSV.WebApi.Models;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.Extensions.DependencyInjection;
using Xunit;
using Topic = Alrenex.Talvivex.Connector.CSV.WebApi.Models.Topic;
using Settings = Alrenex.Talvivex.Connector.CSV.WebApi.Models.Settings;

namespace Connector.CSV.WebApi.Tests;

// Creates the user store as the platform does, starts the real CSV connector service (017) and the web API (016) in this
// process on a temporary data folder; the tests call the web API over loopback HTTP, which reaches the service over IPC.
public sealed class WebApiFixture : IDisposable
{
    public readonly string DataFolder;
    public readonly IIdentityService Identity;
    public readonly HttpClient Http;
    readonly Alrenex.Talvivex.Connector.CSV.Core.Service _service;
    readonly IWebHost _api;

    public WebApiFixture()
    {
        var root = Directory.CreateTempSubdirectory("talvivex-csvapi").FullName;
        DataFolder = Path.Combine(root, "data");
        var secret = Path.Combine(root, "secret");
        // ServiceSettings (010) and HostSettings (002) read appsettings.json beside their assemblies: here both in this folder.
        File.WriteAllText(Path.Combine(AppContext.BaseDirectory, "appsettings.json"),
            $"{{\"Vendor\":\"Alrenex\",\"Product\":\"Talvivex\",\"LaunchAPI\":\"false\",\"DataFolder\":\"{DataFolder}\",\"SecretFolder\":\"{secret}\"}}");
        Directory.CreateDirectory(Path.Combine(AppContext.BaseDirectory, "static"));
        // The user store lives under secret/Core/uac inside the temporary root.
        Identity = IdentityService.Create(secret, Directory.CreateDirectory(Path.Combine(secret, "Core", "uac")).FullName, false);
        // One user per role; each password is the name plus "-password", which the sign-in test
        // relies on.
        foreach (var (name, role) in new[] { ("admin", User.UserRoleAdmin), ("arch", User.UserRoleArchitect), ("op", User.UserRoleOperator) })
            Identity.CreateUser(new User(name, name + "-password", role, User.ProviderType.Basic)).Wait();

        var settings = new ServiceSettings(null, CommonCSV64.ModuleName, CommonCSV64.ShortModuleName, CommonCSV64.DefaultPodServicePort, CommonCSV64.DefaultPodStatusServicePort, false);
        var store = new Alrenex.Talvivex.Common.DataProtection.SecureStore(settings.SecretFolder, settings.ModuleParentFolder, settings.ModuleName, "tests");
        _service = new Alrenex.Talvivex.Connector.CSV.Core.Service(new Alrenex.Talvivex.Connector.CSV.Core.ServiceIds64bit(), store, settings);
        _service.Initialize();
        _service.Start();

        // As ApiHost.Run, without blocking.
        var hostSettings = new HostSettings();
        hostSettings.Initialize(new string[0], CommonCSV64.ModuleName, CommonCSV64.ShortModuleName, CommonCSV64.ConnectorServiceId, CommonCSV64.ConnectorServiceName,
            CommonCSV64.ConnectorWebServiceId, CommonCSV64.ConnectorWebServiceName, 7321, false);
        // Startup reads this static property, so it has to be set before the host is built.
        Startup.HostSettings = hostSettings;
        _api = ApiHost.BuildWebHost(new string[0], hostSettings.BaseUrl);
        _api.Start();
        // Uses the address the server actually bound. The trailing slash in /api/v2/ keeps it when
        // relative URIs such as "topics" are resolved against the base.
        Http = new HttpClient { BaseAddress = new Uri(_api.ServerFeatures.Get<IServerAddressesFeature>().Addresses.First() + "/api/v2/"), Timeout = TimeSpan.FromSeconds(30) };
    }

    public void Dispose()
    {
        // Stops the IPC channel held in the API's service container before stopping the host and
        // then the connector service.
        _api.Services.GetService<IChannel>().Stop();
        _api.StopAsync().Wait(10000);
        _service.Stop();
    }
}

public class WebApiTests : IClassFixture<WebApiFixture>
{
    readonly HttpClient _http;
    readonly WebApiFixture _fx;

    public WebApiTests(WebApiFixture fx)
    {
        _fx = fx;
        _http = fx.Http;
    }

    /// <summary>
    /// Sends the body as JSON when there is one, throws on a non-success status, and reads the
    /// reply as JSON of type T.
    /// </summary>
    async Task<T> Send<T>(HttpMethod method, string uri, object body = null)
    {
        var response = await _http.SendAsync(new HttpRequestMessage(method, uri) { Content = body == null ? null : JsonContent.Create(body) });
        response.EnsureSuccessStatusCode();
        return await response.Content.ReadFromJsonAsync<T>();
    }

    /// <summary>
    /// The web model carries options as camel-case strings ("utf8", "never", "writeNull") rather
    /// than enums.
    /// </summary>
    static Topic NewTopic(string name, string encoding, string separator) => new Topic
    {
        Name = name, AddHeader = true, TextEncoding = encoding, ValueSeparatorOption = separator, BeginNewFileOption = "never",
        WriteUncertainValueOption = "writeValue", WriteBadValueOption = "writeNull"
    };

    [Fact]
    public async Task Topics_are_added_read_updated_cloned_and_deleted()
    {
        var a = await Send<Topic>(HttpMethod.Post, "topics", NewTopic("J1", "utf8", "comma"));
        // An empty name makes the service assign one of the form Topic followed by digits.
        var b = await Send<Topic>(HttpMethod.Post, "topics", NewTopic("", "utf16", "semicolonWithIndicator"));
        Assert.Matches("^Topic[0-9]+$", b.Name);
        // The path form topics/{id} and the query form topics?id= read the same stored topic.
        Assert.Equal(("utf16", "semicolonWithIndicator"), ((await Send<Topic>(HttpMethod.Get, $"topics/{b.Id}")).TextEncoding, (await Send<Topic>(HttpMethod.Get, $"topics?id={b.Id}")).ValueSeparatorOption));

        a.Name = "J1b";
        a.TextEncoding = "ascii";
        var updated = await Send<Topic>(HttpMethod.Patch, $"topics/{a.Id}", a);
        Assert.Equal((a.Id, "J1b", "ascii"), (updated.Id, updated.Name, updated.TextEncoding));
        // POST on an existing topic's Id clones it under the name with " Copy" appended.
        var clone = await Send<Topic>(HttpMethod.Post, $"topics/{a.Id}");
        Assert.Equal("J1b Copy", clone.Name);
        Assert.True(await Send<bool>(HttpMethod.Delete, $"topics/{clone.Id}"));
        var list = await Send<List<Topic>>(HttpMethod.Get, "topics");
        Assert.Contains(list, t => t.Name == "J1b");
        Assert.DoesNotContain(list, t => t.Id == clone.Id);
    }

    [Fact]
    public async Task Exported_topics_import_as_copies_or_update_the_filtered_topic()
    {
        var topic = await Send<Topic>(HttpMethod.Post, "topics", NewTopic("J2", "utf8", "tab"));
        // Export takes a list of topic Ids and returns the topics as one JSON string.
        var json = await Send<string>(HttpMethod.Post, "topics/export", new[] { topic.Id });

        // Importing without a filter adds copies, named like clones, that keep their options.
        var copies = await Send<List<Topic>>(HttpMethod.Post, "topics/import", new ImportJsonParams { Json = json });
        Assert.Equal(("J2 Copy", "tab"), (copies.Single().Name, copies.Single().ValueSeparatorOption));
        // The exported JSON spells options capitalized ("Tab"); changing it to "Comma" and
        // filtering by the topic's Id updates that topic in place, so the same Id comes back with
        // "comma".
        var updated = await Send<List<Topic>>(HttpMethod.Post, "topics/import", new ImportJsonParams { Json = json.Replace("\"Tab\"", "\"Comma\""), ItemFilterIds = new List<int> { topic.Id } });
        Assert.Equal((topic.Id, "comma"), (updated.Single().Id, updated.Single().ValueSeparatorOption));
        // An empty Id list exports all topics, so every listed topic's name must appear in the
        // JSON.
        var all = await Send<string>(HttpMethod.Post, "topics/export", Array.Empty<int>());
        Assert.All(await Send<List<Topic>>(HttpMethod.Get, "topics"), t => Assert.Contains($"\"{t.Name}\"", all));
    }

    [Fact]
    public async Task Settings_name_the_csv_data_folder()
    {
        var settings = await Send<Settings>(HttpMethod.Get, "settings");
        Assert.Equal(Path.Combine(_fx.DataFolder, "modules", CommonCSV64.ModuleName, "data"), settings.DataRootFolder);
    }

    [Fact]
    public async Task Storage_lists_folders_and_files_and_reads_a_file()
    {
        var folder = Directory.CreateDirectory(Path.Combine(_fx.DataFolder, "modules", CommonCSV64.ModuleName, "data", "J4")).FullName;
        File.WriteAllText(Path.Combine(folder, "a.csv"), "A,B\n1,2\n");
        File.WriteAllText(Path.Combine(folder, "b.csv"), "");

        Assert.Contains("J4", await Send<List<string>>(HttpMethod.Get, "storage/folders"));
        // The expected order is b.csv before a.csv, the reverse of the order they were written in.
        Assert.Equal(new[] { "b.csv", "a.csv" }, await Send<List<string>>(HttpMethod.Get, "storage/folders/J4/files"));
        // File content comes back unchanged, including its \n line ends.
        Assert.Equal("A,B\n1,2\n", await Send<string>(HttpMethod.Get, "storage/folders/J4/files/a.csv"));
    }

    /// <summary>
    /// Returns the status without throwing, unlike Send; a Basic header is added only when a user
    /// is given.
    /// </summary>
    async Task<HttpStatusCode> Status(string user, string password)
    {
        var request = new HttpRequestMessage(HttpMethod.Get, "settings");
        if (user != null)
            request.Headers.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes($"{user}:{password}")));
        return (await _http.SendAsync(request)).StatusCode;
    }

    [Fact]
    public async Task Sign_in_is_open_without_user_access_control_and_needs_an_admin_or_architect_with_it()
    {
        // User access control starts disabled, so a request without credentials succeeds.
        Assert.Equal(HttpStatusCode.OK, await Status(null, null));
        await _fx.Identity.SetIsEnabled(true);
        try
        {
            Assert.Equal(HttpStatusCode.Unauthorized, await Status(null, null));
            Assert.Equal(HttpStatusCode.OK, await Status("admin", "admin-password"));
            Assert.Equal(HttpStatusCode.OK, await Status("arch", "arch-password"));
            // With access control on, a valid operator is refused with Forbidden, while a wrong
            // password is Unauthorized.
            Assert.Equal(HttpStatusCode.Forbidden, await Status("op", "op-password"));
            Assert.Equal(HttpStatusCode.Unauthorized, await Status("arch", "wrong-password"));
        }
        finally
        {
            // Disabled again even when an assert fails, so other tests on the shared fixture keep
            // working without credentials.
            await _fx.Identity.SetIsEnabled(false);
        }
    }
}
