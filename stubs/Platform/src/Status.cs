// Stands in for the central platform's status monitor and its telemetry settings: it connects to a connector's status
// service (the connector's ConnectorStatusServiceId in the ServiceEndpoints files) and streams its log messages, and it
// sends ApplyTelemetrySettingsRequest (data terminal operation 10) to the connector service.
// Usage (see Program.cs for the common options):
//   status [--seconds=N]                     the status tree, then the log messages (the backlog first, then new ones
//                                            as they happen) for N seconds (default 10)
//   telemetry --endpoint=URL [--protocol=HttpProtobuf|Grpc] [--tracing] [--logging]
//                                            apply the telemetry settings; without --tracing/--logging they are off
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Alrenex.Talvivex.Common.IPC;
using Alrenex.Talvivex.Common.IPC.Client;
using Alrenex.Talvivex.Common.IPC.Contracts;
using Alrenex.Talvivex.Common.IPC.Contracts.DataTerminalRequests;
using Alrenex.Talvivex.Common.IPC.Contracts.StatusProviderRequests;
using Alrenex.Talvivex.Common.IPC.Server;
using Alrenex.Talvivex.Common.Logging;
using Alrenex.Talvivex.Connector.CSV.IPC.Contracts;
using Alrenex.Talvivex.Connector.SOAP.IPC.Contracts;

namespace Alrenex.Talvivex.Stubs.Platform
{
	static class Status
	{
		static readonly Dictionary<string, Guid> StatusServices = new Dictionary<string, Guid>
		{
			["csv"] = CommonCSV64.ConnectorStatusServiceId,
			["soap"] = CommonSOAP64.ConnectorStatusServiceId,
		};

		static readonly TimeSpan Timeout = Program.Timeout;

		public static async Task<int> Run(string command, ServiceEndpoints endpoints, ClientChannelFactory channels, string connector, Guid serviceId, ILookup<string, string> options)
		{
			if (command == "telemetry")
				return await Telemetry(channels, serviceId, options);

			var channel = new ClientTcpStream(0, "Platform status monitor", StatusServices.TryGetValue(connector, out var id) ? id : Guid.Parse(connector), new Receiver(), endpoints, new NullLogger(), 60000);
			channel.Start();
			try
			{
				var route = SetStreamingOptionsRequest.CreateRoute();
				var response = Serializer.Deserialize<SetStreamingOptionsResponse>(await channel.SendAndReceiveAsync(route.TargetId, route.OperationId,
					Serializer.Serialize(new SetStreamingOptionsRequest { options = StreamingOptions.Logs })).WaitAsync(Timeout));
				Console.WriteLine($"streaming: {response.options}");
				Print(await new StatusProviderServiceRpc("Platform status", channel).GetStatusAsync(0).WaitAsync(Timeout), "");
				await Task.Delay(TimeSpan.FromSeconds(int.Parse(options["seconds"].FirstOrDefault() ?? "10")));
				return 0;
			}
			finally
			{
				channel.Stop();
			}
		}

		static void Print(StatusNode node, string indent)
		{
			Console.WriteLine($"{indent}status {node?.Id} {node?.Name}: {node?.Status}");
			foreach (var child in node?.Children ?? new List<StatusNode>())
				Print(child, indent + "  ");
		}

		static async Task<int> Telemetry(ClientChannelFactory channels, Guid serviceId, ILookup<string, string> options)
		{
			var channel = channels.CreateChannel("Platform telemetry", serviceId, null, null, new NullLogger());
			channel.Start();
			try
			{
				var request = new ApplyTelemetrySettingsRequest
				{
					IsTracingEnabled = options.Contains("tracing"), IsLoggingEnabled = options.Contains("logging"),
					EndpointUrl = new Uri(options["endpoint"].FirstOrDefault() ?? "http://localhost:4317"), Protocol = options["protocol"].FirstOrDefault() ?? "Grpc",
					MetricsExportIntervalMilliseconds = 30000, AuthenticationScheme = "None"
				};
				// DataTerminalRpc has no method for this operation; the request goes over the channel as the platform sends it.
				var response = Serializer.Deserialize<ApplyTelemetrySettingsResponse>(await channel.SendAndReceiveAsync(Common.IPC.Contracts.Common.TargetIdDataTerminal,
					Common.IPC.Contracts.Common.DataTerminalOpIdApplyTelemetrySettings, Serializer.Serialize(request)).WaitAsync(Timeout));
				Console.WriteLine($"applied: {response.Success}");
				return response.Success ? 0 : 1;
			}
			finally
			{
				channel.Stop();
			}
		}

		/// <summary>
		/// Receives the log messages the status service streams (target 7), through the status receiver dispatch.
		/// </summary>
		class Receiver : ITargetDispatchConcurrent, IStatusReceiver
		{
			static readonly string[] Levels = { "dbg", "inf", "wrn", "err" };
			readonly StatusReceiverDispatch _dispatch;

			public Receiver() { _dispatch = new StatusReceiverDispatch(this); }

			public Task OnChannelConnected(IChannel channel) => Task.CompletedTask;
			public Task OnChannelDisconnected(IChannel channel) => Task.CompletedTask;
			public Task DispatchToTarget(IChannel channel, RpcRoute route, byte[] payload) => _dispatch.DispatchToOperation(channel, route, payload);

			// A batch (the backlog) comes newest first; it is printed oldest first.
			public void ReceiveLogMessages(List<LogMessage> messages)
			{
				foreach (var message in (messages ?? new List<LogMessage>()).OrderBy(m => m.id))
					Console.WriteLine($"{message.time} {Levels[Math.Min(message.level, (byte)3)]} [{message.source}] {message.message}");
			}

			public void ReceiveLogMessage(LogMessage message) => ReceiveLogMessages(new List<LogMessage> { message });
			public void ReceiveStatusNodes(List<StatusNode> statusNodes) => statusNodes?.ForEach(n => Print(n, ""));
			public void ReceiveStatusNode(StatusNode statusNode) => Print(statusNode, "");
		}
	}
}
