/*
 * Exercises the CSV connector service end to end over its IPC. The class fixture starts one
 * service and one client stream that every test in the class shares, so each test adds its own
 * template with a distinct name (J5, J6, J7, Specific) and looks its topics up by that Id or name.
 * Templates are added through TopicsRpc, listed and validated through the data terminal RPC, and
 * filled with rows through the data sink RPC. Projects are saved and restored through raw requests
 * to the project target. File checks read the CSV the service writes under the data folder's
 * modules folder.
 */
using System.Net;
using System.Text;
using System.Threading.Channels;
using Alrenex.Talvivex.Common.IPC;
using Alrenex.Talvivex.Common.IPC.Client;
using Alrenex.Talvivex.Common.IPC.Contracts;
using Alrenex.Talvivex.Common.IPC.Contracts.ProjectRequests;
using Alrenex.Talvivex.Common.Logging;
using Alrenex.Talvivex.Common.ServiceHost;
using Alrenex.Talvivex.Connector.CSV.IPC.Client;
using Alrenex.Talvivex.Connector.CSV.IPC.Contracts;
using Xunit;
using Topic = Alrenex.Talvivex.Connector.CSV.IPC.Contracts.Topic;

namespace Connector.CSV.Tests;

// Starts the real CSV connector service (017) in this process on a temporary data folder; the tests
// talk to it over its IPC, as the platform and the web API do.
public sealed class CsvServiceFixture : IDisposable
{
    /// <summary>
    /// Root of the service's files; sink output lands in modules/&lt;module
    /// name&gt;/data/&lt;template name&gt; below it, as the sink tests build the path.
    /// </summary>
    public readonly string DataFolder;
    public readonly ClientTcpStream Channel;
    public readonly ClientChannelFactory Channels;
    readonly Alrenex.Talvivex.Connector.CSV.Core.Service _service;

    public CsvServiceFixture()
    {
        // A fresh temporary root for each fixture, so the exact line lists asserted below never
        // meet a file left from an earlier run.
        var root = Directory.CreateTempSubdirectory("talvivex-csv").FullName;
        DataFolder = Path.Combine(root, "data");
        // ServiceSettings reads appsettings.json beside the ServiceHost assembly.
        File.WriteAllText(Path.Combine(AppContext.BaseDirectory, "appsettings.json"),
            $"{{\"Vendor\":\"Alrenex\",\"Product\":\"Talvivex\",\"LaunchAPI\":\"false\",\"DataFolder\":\"{DataFolder}\",\"SecretFolder\":\"{Path.Combine(root, "secret")}\"}}");
        // Created after appsettings.json is written, because the settings read it; SecretFolder
        // and DataFolder therefore point into the temporary root.
        var settings = new ServiceSettings(null, CommonCSV64.ModuleName, CommonCSV64.ShortModuleName, CommonCSV64.DefaultPodServicePort, CommonCSV64.DefaultPodStatusServicePort, false);
        var store = new Alrenex.Talvivex.Common.DataProtection.SecureStore(settings.SecretFolder, settings.ModuleParentFolder, settings.ModuleName, "tests");
        _service = new Alrenex.Talvivex.Connector.CSV.Core.Service(new Alrenex.Talvivex.Connector.CSV.Core.ServiceIds64bit(), store, settings);
        _service.Initialize();
        _service.Start();
        // Both clients are given ServiceEndpoints on the same DataFolder the service was
        // configured with. Channels is the factory the terminal and sink RPCs open their own
        // connections from, while Channel is one started stream shared by TopicsRpc and the
        // project requests.
        Channels = new ClientChannelFactory(new ServiceEndpoints(DataFolder, new NullLogger()));
        Channel = new ClientTcpStream(0, "tests", CommonCSV64.ConnectorServiceId, null, new ServiceEndpoints(DataFolder, new NullLogger()), new NullLogger(), 5000);
        Channel.Start();
    }

    public void Dispose()
    {
        // Stops the client stream first, then the service; the temporary folder is left in place.
        Channel.Stop();
        _service.Stop();
    }
}

/// <summary>
/// IClassFixture makes xUnit build one CsvServiceFixture for all tests of this class and dispose it
/// after the last one.
/// </summary>
public class CsvServiceTests : IClassFixture<CsvServiceFixture>
{
    readonly CsvServiceFixture _fx;
    readonly TopicsRpc _topics;

    public CsvServiceTests(CsvServiceFixture fx)
    {
        _fx = fx;
        _topics = new TopicsRpc(fx.Channel);
    }

    /// <summary>
    /// Puts a 30-second ceiling on every awaited RPC, so a reply that never comes fails the test
    /// with a TimeoutException instead of hanging the run.
    /// </summary>
    static async Task<T> Timed<T>(Task<T> task) => await task.WaitAsync(TimeSpan.FromSeconds(30));

    /// <summary>
    /// Adds a template with fixed options: UTF-8, comma separator, header row, a single file
    /// (Never), status columns, uncertain values written and bad values written as empty. The sink
    /// tests' expected lines depend on exactly these options, and the returned topic carries the Id
    /// the service assigned.
    /// </summary>
    Task<Topic> AddTemplate(string name) => Timed(_topics.AddTopic(new Topic
    {
        Name = name, AddHeader = true, TextEncoding = Topic.TextEncodingType.Utf8, ValueSeparatorOption = Topic.ValueSeparatorOptionType.Comma,
        BeginNewFileOption = Topic.BeginNewFileOptionType.Never, WriteValueStatus = true,
        WriteUncertainValueOption = Topic.WriteValueOptionType.WriteValue, WriteBadValueOption = Topic.WriteValueOptionType.WriteNull
    }));

    /// <summary>
    /// Sends a serialized request to the project target under an operation code (1 download, 2
    /// upload, 3 download format, 4 upload format, as the callers use them) and deserializes the
    /// reply as T, with the same 30-second limit.
    /// </summary>
    async Task<T> Project<T>(ushort op, byte[] request) =>
        Serializer.Deserialize<T>(await _fx.Channel.SendAndReceiveAsync(Alrenex.Talvivex.Common.IPC.Contracts.Common.TargetIdProject, op, request).WaitAsync(TimeSpan.FromSeconds(30)));

    // Collects the connector's acknowledgements of written transactions.
    class SinkClient : IDataSinkClient
    {
        /// <summary>
        /// Unbounded, so an ack callback never waits for the test; result codes queue in arrival
        /// order and a test reads one after each OnDataChange.
        /// </summary>
        public readonly Channel<int> Acks = System.Threading.Channels.Channel.CreateUnbounded<int>();
        public void OnChannelConnected(IChannel channel) { }
        public void OnChannelDisconnected(IChannel channel) { }
        public void KeepAlive() { }
        public Task AckWriteTransaction(uint transactionId, int resultCode) => Acks.Writer.WriteAsync(resultCode).AsTask();
        /// <summary>
        /// Both other callbacks funnel into the same queue, so a test sees the result code
        /// whichever kind of acknowledgement arrives.
        /// </summary>
        public Task AckWriteTransactionWithValues(uint transactionId, int resultCode, List<DataValue> returnValues) => AckWriteTransaction(transactionId, resultCode);
        public Task NackWriteTransaction(uint transactionId, int resultCode) => AckWriteTransaction(transactionId, resultCode);
    }

    [Fact]
    public async Task Data_terminal_lists_templates_as_generic_topics_and_validates_them()
    {
        var template = await AddTemplate("J5");
        var terminal = new DataTerminalRpc("tests", _fx.Channels, CommonCSV64.ConnectorServiceId, IPAddress.Loopback, null, new NullLogger());

        // Lists all topics with no access filter and picks this template by Id; templates are
        // expected to appear as Generic topics under their own name.
        var topic = (await Timed(terminal.GetTopicsAsync(DataTopicAccessFilterType.None))).DataTopics.Single(t => t.Id == template.Id);
        Assert.Equal(("J5", DataTopic.GenericsType.Generic), (topic.Name, topic.Generics));
        // At least one rather than an exact count, because other tests in this class add templates
        // to the same service.
        Assert.True(await Timed(terminal.GetTopicCountAsync(DataTopicAccessFilterType.None)) >= 1);
        Assert.Equal("J5", (await Timed(terminal.GetTagsAsync(new List<int> { template.Id }))).DataTopics.Single().Name);
        // Validates the template's Id together with 99999, which is expected to match no topic, so
        // exactly one error is expected.
        var validation = await Timed(terminal.ValidateTopicsAsync(null, DataTopic.AccessType.ReadWrite, new List<SubscriptionTopic> { new SubscriptionTopic { TopicId = template.Id }, new SubscriptionTopic { TopicId = 99999 } }));
        Assert.Equal(1, validation.ErrorCount);
    }

    [Fact]
    public async Task Data_sink_writes_received_rows_into_the_templates_folder()
    {
        var template = await AddTemplate("J6");
        var client = new SinkClient();
        var sink = new DataSinkRpc("tests", CommonCSV64.ConnectorServiceId, IPAddress.Loopback, _fx.Channels, client, new NullLogger());
        sink.Start();
        // The platform's generic topic: its Id 1 and point Ids 1 and 2 are source Ids, and
        // GeneratorTopicId ties it to the template, so it is written into the template's folder
        // under the name Task.
        var topic = new DataTopic { Id = 1, Name = "Task", Generics = DataTopic.GenericsType.Generic, GeneratorTopicId = template.Id,
            DataPoints = new List<DataPoint> { new DataPoint { Id = 1, Name = "A" }, new DataPoint { Id = 2, Name = "B" } } };
        // BeginReceive returns a mapping from each source point Id to the sink Id the service
        // assigned; the values below must be sent under those sink Ids.
        var ids = (await Timed(sink.BeginReceive(7, "tests", new List<DataTerminalCredentials>(), new List<DataTopic> { topic }))).GenericMappings.ToDictionary(m => m.SourceId, m => m.SinkId);

        // Transaction 1: A = 1.5 with status 0 and B = "x,y" with 0x40000000. The comma inside B
        // makes the writer quote it, giving the second expected line.
        sink.OnDataChange(7, 1, DateTime.UtcNow, new List<DataValue> { new DataValue(ids[1], 1.5, 0, 0u), new DataValue(ids[2], "x,y", 0, 0x40000000u) });
        Assert.Equal(0, await Timed(client.Acks.Reader.ReadAsync().AsTask()));
        // Transaction 2 sends only A, with status 0x80000000. Under WriteNull, A is written empty
        // with its status, and B repeats its last value and status:
        // ",0x80000000,\"x,y\",0x40000000".
        sink.OnDataChange(7, 2, DateTime.UtcNow, new List<DataValue> { new DataValue(ids[1], 2.5, 0, 0x80000000u) });
        Assert.Equal(0, await Timed(client.Acks.Reader.ReadAsync().AsTask()));
        sink.EndReceive(7, new List<int> { 1 });
        // Nothing signals that the file is complete after EndReceive, so the test waits half a
        // second before stopping the sink and reading the file.
        await Task.Delay(500);
        sink.Stop();

        var file = Path.Combine(_fx.DataFolder, "modules", CommonCSV64.ModuleName, "data", "J6", "Task.csv");
        Assert.Equal(new[] { "A,A Status,B,B Status", "1.5,0x00000000,\"x,y\",0x40000000", ",0x80000000,\"x,y\",0x40000000" }, File.ReadAllLines(file));
    }

    [Fact]
    public async Task Data_sink_writes_a_stored_topic_with_specific_tags_into_its_own_folder()
    {
        var stored = await AddTemplate("Specific");
        var client = new SinkClient();
        var sink = new DataSinkRpc("tests", CommonCSV64.ConnectorServiceId, IPAddress.Loopback, _fx.Channels, client, new NullLogger());
        sink.Start();
        // Generics None with the stored topic's own Id: no generic mapping is asserted, and the
        // values below go out under the point Ids 11 and 12 as they are.
        var topic = new DataTopic { Id = stored.Id, Name = "Specific", Generics = DataTopic.GenericsType.None,
            DataPoints = new List<DataPoint> { new DataPoint { Id = 11, Name = "A" }, new DataPoint { Id = 12, Name = "B" } } };
        Assert.True((await Timed(sink.BeginReceive(8, "tests", new List<DataTerminalCredentials>(), new List<DataTopic> { topic }))).DataSinkEstablished);

        sink.OnDataChange(8, 1, DateTime.UtcNow, new List<DataValue> { new DataValue(11, 1.5, 0, 0u), new DataValue(12, 2.5, 0, 0u) });
        Assert.Equal(0, await Timed(client.Acks.Reader.ReadAsync().AsTask()));
        // Ends receive with the stored topic's Id, where the generic test passed its source topic
        // Id 1.
        sink.EndReceive(8, new List<int> { stored.Id });
        await Task.Delay(500);
        sink.Stop();

        // A stored topic writes into a folder named after itself and a file of the same name,
        // unlike the generic case where the folder is the template's and the file is the generic
        // topic's.
        var file = Path.Combine(_fx.DataFolder, "modules", CommonCSV64.ModuleName, "data", "Specific", "Specific.csv");
        Assert.Equal(new[] { "A,A Status,B,B Status", "1.5,0x00000000,2.5,0x00000000" }, File.ReadAllLines(file));
    }

    /// <summary>
    /// Downloads the project in format version "2"; the password is only passed for
    /// PasswordEncryption and stays null otherwise.
    /// </summary>
    async Task<byte[]> DownloadFormat(ProjectFormatTypes.EncryptionOptionType encryption, string password = null) =>
        (await Project<DownloadProjectFormatResponse>(3, Serializer.Serialize(new DownloadProjectFormatRequest { FormatVersion = "2", EncryptionOption = encryption, EncryptionPassword = password }))).Content;

    [Fact]
    public async Task Project_download_and_upload_restore_the_topics()
    {
        var template = await AddTemplate("J7");
        // The plain binary project, taken while J7 exists and uploaded again below to restore it.
        var binary = (await Project<DownloadProjectResponse>(1, Serializer.Serialize(new DownloadProjectRequest()))).Content;
        // The format's ModuleProject goes back as it came: plain JSON without encryption, else encrypted with the password.
        Assert.Contains("\"J7\"", Encoding.UTF8.GetString(Serializer.Deserialize<ModuleProject>(await DownloadFormat(ProjectFormatTypes.EncryptionOptionType.NoEncryption)).Content));
        var json = await DownloadFormat(ProjectFormatTypes.EncryptionOptionType.PasswordEncryption, "secret-1");
        // With password encryption the content no longer contains the template's name in clear
        // text.
        Assert.DoesNotContain("\"J7\"", Encoding.UTF8.GetString(Serializer.Deserialize<ModuleProject>(json).Content));

        // Removing the template first shows that the upload below brings it back with the same Id
        // and name.
        Assert.True(await Timed(_topics.RemoveTopic(template.Id)));
        Assert.Equal(0, (await Project<UploadProjectResponse>(2, Serializer.Serialize(new UploadProjectRequest { Content = binary }))).Result.ResultCode);
        Assert.Contains(await Timed(_topics.GetTopics()), t => t.Id == template.Id && t.Name == "J7");

        // Uploads the encrypted format with the same password and ReplaceExisting set, while J7
        // exists again.
        var replaced = await Project<UploadProjectFormatResponse>(4, Serializer.Serialize(new UploadProjectFormatRequest { Content = json, ReplaceExisting = true, DecryptionPassword = "secret-1" }));
        Assert.Equal(0, replaced.Result.ResultCode);
        // Single by name: replacing must leave exactly one topic named J7 rather than adding a
        // copy.
        var restored = (await Timed(_topics.GetTopics())).Single(t => t.Name == "J7");
        // The options AddTemplate set survive the encrypted round trip.
        Assert.Equal((Topic.ValueSeparatorOptionType.Comma, Topic.WriteValueOptionType.WriteNull), (restored.ValueSeparatorOption, restored.WriteBadValueOption));
    }
}
