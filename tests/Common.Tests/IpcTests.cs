/*
 * Exercises the IPC layer: a TCP server and client that find each other through an endpoint file
 * in a data folder, round trips of contracts and data values, stopping a named pipe server that
 * never had a client, and the subscription bookkeeping of DataSourceServiceBase driven through a
 * recording channel.
 */
using Alrenex.Talvivex.Common.IPC;
using Alrenex.Talvivex.Common.IPC.Client;
using Alrenex.Talvivex.Common.IPC.Contracts;
using Alrenex.Talvivex.Common.IPC.Contracts.DataSubscriberRequests;
using Alrenex.Talvivex.Common.IPC.Server;
using Alrenex.Talvivex.Common.Logging;
using Xunit;

namespace Common.Tests;

public class IpcTests
{
    // Answers every request with its payload reversed.
    class ReverseDispatch : ITargetDispatchConcurrent
    {
        public Task OnChannelConnected(IChannel channel) => Task.CompletedTask;
        public Task OnChannelDisconnected(IChannel channel) => Task.CompletedTask;
        public Task DispatchToTarget(IChannel channel, RpcRoute route, byte[] payload)
        {
            // The reply goes out on the request's own route, whatever target and operation it
            // names.
            channel.Send(route, payload.Reverse().ToArray());
            return Task.CompletedTask;
        }
    }

    [Fact]
    public async Task ClientFindsServerThroughEndpointFileAndGetsAnswer()
    {
        var dataFolder = Directory.CreateTempSubdirectory("talvivex-ipc").FullName;
        var endpoints = new ServiceEndpoints(dataFolder, new NullLogger());
        var serviceId = Guid.NewGuid();
        // Port 0 lets the system choose the port; the client learns it from the endpoint file the
        // server writes under core/services, named by the service id.
        var server = new ServerTcpStream(endpoints, serviceId, "test-server", 0, new ReverseDispatch(), new NullLogger());
        server.Start();
        var client = new ClientTcpStream(1, "test-client", serviceId, null, endpoints, new NullLogger());
        try
        {
            client.Start();
            // Target 42 and operation 7 are arbitrary: ReverseDispatch ignores the route, so only
            // the reversed bytes matter.
            var answer = await client.SendAndReceiveAsync(42, 7, new byte[] { 1, 2, 3 }).WaitAsync(TimeSpan.FromSeconds(30));
            Assert.Equal(new byte[] { 3, 2, 1 }, answer);
            Assert.True(File.Exists(Path.Combine(dataFolder, "core", "services", serviceId + ".ep")));
        }
        finally
        {
            client.Stop();
            server.Stop();
        }
    }

    [Fact]
    public void ContractsAndNestedByteArraysReadBackAsWritten()
    {
        var stream = new MemoryStream();
        // A jagged array must come back with the same inner lengths, here 3 and 1.
        DataValue.EncodeValueObject(new BinaryWriter(stream), new byte[][] { new byte[] { 1, 2, 3 }, new byte[] { 4 } });
        stream.Position = 0;
        Assert.Equal(new byte[][] { new byte[] { 1, 2, 3 }, new byte[] { 4 } }, DataValue.DecodeValueObject(new BinaryReader(stream)));

        Assert.Equal(new byte[] { 1, 2, 3 }, Serializer.Deserialize<MessageBlob>(Serializer.Serialize(new MessageBlob { Blob = new byte[] { 1, 2, 3 } })).Blob);
        var tag = Serializer.Deserialize<SubscriptionTag>(Serializer.Serialize(new SubscriptionTag(5, 7)));
        Assert.Equal((5, 7), (tag.TagId, tag.TopicId));
    }

    [Fact]
    public void ServerPipeStopsWithNoClientConnected()
    {
        var pipe = new ServerPipe("talvivex-test-" + Guid.NewGuid().ToString("N"), null);
        // RunAsync is not awaited; the sleep lets the pipe start waiting for a client before
        // StopAsync, which must finish within 10 s.
        pipe.RunAsync();
        Thread.Sleep(500);
        Assert.True(Task.Run(pipe.StopAsync).Wait(TimeSpan.FromSeconds(10)));
    }

    class TestChannel : IChannel
    {
        /// <summary>
        /// Records only routes; SendAndReceiveAsync throws, so the data source may only push to
        /// this channel.
        /// </summary>
        public List<RpcRoute> Sent = new();
        public uint ChannelId => 1;
        public void Start() { }
        public void Stop() { }
        public void Send(RpcRoute route, byte[] payload) => Sent.Add(route);
        public Task<byte[]> SendAndReceiveAsync(ushort targetId, ushort operationId, byte[] payload) => throw new NotSupportedException();
    }

    class TestSource : DataSourceServiceBase
    {
        /// <summary>
        /// Collects the topic ids the base class deactivates, so a test can check that none were.
        /// </summary>
        public List<int> Deactivated = new();
        public TestSource() : base(false, new NullLogger(), null) { }
        protected override void ActivateTopics(List<DataTerminalCredentials> credentials, List<SubscriptionTopic> topics) { }
        protected override bool ValidateTopics(List<DataTerminalCredentials> credentials, List<SubscriptionTopic> topics) => true;
        protected override void DeactivateTopics(List<int> topicIds) => Deactivated.AddRange(topicIds);
    }

    static async Task<Guid> Subscribe(TestSource source, IChannel channel, Guid subscriptionId)
    {
        // Topic 1 with the single tag 10, which the data sent in the test matches.
        var topic = new SubscriptionTopic(1, Guid.Empty);
        topic.AddTagId(10);
        var result = await source.Subscribe(channel, new List<DataTerminalCredentials>(), new List<SubscriptionTopic> { topic }, "test", Guid.NewGuid(), subscriptionId);
        source.ActivateSubscription(result.SubscriptionId);
        return result.SubscriptionId;
    }

    [Fact]
    public async Task DataSourceKeepsLiveSubscriptionWhenItsIdIsSubscribedAgain()
    {
        using var source = new TestSource();
        var channel = new TestChannel();
        var id = await Subscribe(source, channel, Guid.NewGuid());
        // Subscribing again with a live subscription's id gives Guid.Empty instead of a new id and
        // must leave the first subscription active.
        Assert.Equal(Guid.Empty, await Subscribe(source, channel, id));

        // A value for tag 10 must still reach the channel as an OnDataChange send, with no topic
        // deactivated.
        Assert.True(source.SendDataToSubscribers(new List<DataValue> { new DataValue(10, 1.5, 0, 0) }));
        var dataRoute = OnDataChangeRequest.CreateRoute();
        Assert.Contains(channel.Sent, r => r.TargetId == dataRoute.TargetId && r.OperationId == dataRoute.OperationId);
        Assert.Empty(source.Deactivated);
    }
}
