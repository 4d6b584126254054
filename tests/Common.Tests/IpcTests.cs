using Alrenex.Talvivex.Common.IPC;
using Alrenex.Talvivex.Common.IPC.Client;
using Alrenex.Talvivex.Common.IPC.Contracts;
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
        var server = new ServerTcpStream(endpoints, serviceId, "test-server", 0, new ReverseDispatch(), new NullLogger());
        server.Start();
        var client = new ClientTcpStream(1, "test-client", serviceId, null, endpoints, new NullLogger());
        try
        {
            client.Start();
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
}
