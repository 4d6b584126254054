// Stands in for the central platform that drives a connector service: it finds the running service through the
// ServiceEndpoints files in the DataFolder and calls it with the project's own IPC clients (006 DataTerminalRpc,
// DataSinkRpc and the 007 project requests over a ClientTcpStream), as the platform does.
// Usage: Platform [--datafolder=DIR] [--connector=csv|soap|<service guid>] <command> [arguments]
//   topics                                   list the topics (data terminal) and their count
//   tags <topicId>...                        the topics with their tags
//   validate <topicId>...                    validate the topics for read-write access
//   write <topicId> --tags=a,b [--name=N] --row=v1,v2 [--row=...]
//                                            begin a receive on a topic generated from template <topicId> with the
//                                            tags, write one transaction per row, end the receive. A value ending
//                                            in '?' is sent as uncertain, in '!' as bad; numbers go as doubles.
//                                            A specific topic (a SOAP method) is used itself: the row values go to
//                                            the tags named, its output tags are added, and the values that come
//                                            back with the acknowledgement are shown.
//   download <file> [--format=2 [--password=P]]
//                                            download the project (binary, or the JSON of format "2", encrypted
//                                            with the password when one is given)
//   upload <file> [--format=2 [--password=P]] [--replace]
//                                            upload a project file written by download (or a format "2" JSON file)
//   status, telemetry                        see Status.cs
//   uac, user, oauth                         see UserStore.cs
// DataFolder comes from --datafolder or from appsettings.json beside this program.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Alrenex.Talvivex.Common.IPC;
using Alrenex.Talvivex.Common.IPC.Client;
using Alrenex.Talvivex.Common.IPC.Contracts;
using Alrenex.Talvivex.Common.IPC.Contracts.Helpers;
using Alrenex.Talvivex.Common.IPC.Contracts.ProjectRequests;
using Alrenex.Talvivex.Common.Logging;
using Alrenex.Talvivex.Connector.CSV.IPC.Contracts;
using Alrenex.Talvivex.Connector.SOAP.IPC.Contracts;

namespace Alrenex.Talvivex.Stubs.Platform
{
	static class Program
	{
		static readonly Dictionary<string, Guid> Connectors = new Dictionary<string, Guid>
		{
			["csv"] = CommonCSV64.ConnectorServiceId,
			["soap"] = CommonSOAP64.ConnectorServiceId,
		};

		internal static readonly TimeSpan Timeout = TimeSpan.FromSeconds(20);

		// The IPC channels run on foreground threads, so the program exits explicitly.
		static async Task Main(string[] args)
		{
			Environment.Exit(await Run(args));
		}

		static async Task<int> Run(string[] args)
		{
			var options = args.Where(a => a.StartsWith("--")).Select(a => a.Substring(2).Split('=', 2)).ToLookup(a => a[0], a => a.Length > 1 ? a[1] : "");
			var words = args.Where(a => !a.StartsWith("--")).ToList();
			if (words.Count == 0)
			{
				Console.Error.WriteLine("Usage: Platform [--datafolder=DIR] [--connector=csv|soap|<guid>] topics|tags|validate|write|download|upload ...");
				return 2;
			}
			var dataFolder = options["datafolder"].FirstOrDefault()
				?? JsonDocument.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "appsettings.json"))).RootElement.GetProperty("DataFolder").GetString();
			var connector = options["connector"].FirstOrDefault() ?? "csv";
			var serviceId = Connectors.TryGetValue(connector, out var id) ? id : Guid.Parse(connector);
			var endpoints = new ServiceEndpoints(dataFolder, new NullLogger());
			var channels = new ClientChannelFactory(endpoints);
			var ids = words.Skip(1).Select(w => int.TryParse(w, out var n) ? n : 0).ToList();

			switch (words[0])
			{
				case "topics":
				{
					var terminal = Terminal(channels, serviceId);
					var topics = await terminal.GetTopicsAsync(DataTopicAccessFilterType.None).WaitAsync(Timeout);
					foreach (var topic in topics?.DataTopics ?? new List<DataTopic>())
						Console.WriteLine($"{topic.Id}\t{topic.Name}\t{topic.Generics}\t{topic.Version}");
					Console.WriteLine($"count: {await terminal.GetTopicCountAsync(DataTopicAccessFilterType.None).WaitAsync(Timeout)}");
					return 0;
				}
				case "tags":
				{
					var topics = await Terminal(channels, serviceId).GetTagsAsync(ids).WaitAsync(Timeout);
					foreach (var topic in topics?.DataTopics ?? new List<DataTopic>())
						Console.WriteLine($"{topic.Id}\t{topic.Name}: {string.Join(", ", (topic.DataPoints ?? new List<DataPoint>()).Select(p => $"{p.Id} {p.Name} ({p.Direction})"))}");
					return topics == null ? 1 : 0;
				}
				case "validate":
				{
					var result = await Terminal(channels, serviceId).ValidateTopicsAsync(null, DataTopic.AccessType.ReadWrite, ids.Select(i => new SubscriptionTopic { TopicId = i }).ToList()).WaitAsync(Timeout);
					Console.WriteLine($"errors: {result?.ErrorCount}");
					return result?.ErrorCount == 0 ? 0 : 1;
				}
				case "write":
					return await Write(channels, serviceId, ids.FirstOrDefault(), options);
				case "download":
				case "upload":
					return await Project(channels, serviceId, words[0], words.ElementAtOrDefault(1), options);
				case "status":
				case "telemetry":
					return await Status.Run(words[0], endpoints, channels, connector, serviceId, options);
				case "uac":
				case "user":
				case "oauth":
					return await UserStore.Run(words, options);
				default:
					Console.Error.WriteLine($"Unknown command {words[0]}");
					return 2;
			}
		}

		static DataTerminalRpc Terminal(ClientChannelFactory channels, Guid serviceId)
		{
			return new DataTerminalRpc("Platform terminal", channels, serviceId, IPAddress.Loopback, null, new NullLogger());
		}

		static async Task<int> Write(ClientChannelFactory channels, Guid serviceId, int templateId, ILookup<string, string> options)
		{
			var tags = options["tags"].FirstOrDefault()?.Split(',') ?? new string[0];
			var topic = (await Terminal(channels, serviceId).GetTagsAsync(new List<int> { templateId }).WaitAsync(Timeout))?.DataTopics?.FirstOrDefault();
			if (topic?.Generics == DataTopic.GenericsType.None)
				topic.DataPoints = tags.Select(t => topic.DataPoints.Single(p => p.Name == t))
					.Concat(topic.DataPoints.Where(p => p.Direction == DataPoint.DirectionType.Output && !tags.Contains(p.Name))).ToList();
			else
				topic = new DataTopic
				{
					Id = 1, Name = options["name"].FirstOrDefault() ?? $"Task{templateId}", Generics = DataTopic.GenericsType.Generic, GeneratorTopicId = templateId,
					DataPoints = tags.Select((t, i) => new DataPoint { Id = i + 1, Name = t }).ToList()
				};
			var client = new SinkClient();
			var sink = new DataSinkRpc("Platform sink", serviceId, IPAddress.Loopback, channels, client, new NullLogger());
			sink.Start();
			try
			{
				const uint clientId = 1;
				var begin = await sink.BeginReceive(clientId, "Platform", new List<DataTerminalCredentials>(), new List<DataTopic> { topic }).WaitAsync(Timeout);
				if (begin == null || !begin.DataSinkEstablished)
				{
					Console.Error.WriteLine("BeginReceive failed (see the connector's log)");
					return 1;
				}
				var sinkIds = begin.GenericMappings.ToDictionary(m => m.SourceId, m => m.SinkId);
				Console.WriteLine($"receiving: {string.Join(", ", (topic.DataPoints ?? new List<DataPoint>()).Select(p => $"{p.Name} -> {sinkIds[p.Id]}"))}");
				sink.KeepAlive(new List<uint> { clientId });
				uint transactionId = 0;
				foreach (var row in options["row"])
				{
					var now = DateTime.UtcNow;
					var values = row.Split(',').Select((v, i) => Value(sinkIds[topic.DataPoints[i].Id], v, now)).ToList();
					sink.OnDataChange(clientId, ++transactionId, now, values);
					var (code, returned) = await client.Acks.Reader.ReadAsync().AsTask().WaitAsync(Timeout);
					Console.WriteLine($"row {transactionId}: {row} -> {code}{string.Concat((returned ?? new List<DataValue>()).Select(v => $" {topic.DataPoints.Single(p => sinkIds[p.Id] == v.valueId).Name}={v.GetDecodedValue()}"))}");
				}
				sink.EndReceive(clientId, new List<int> { topic.Id });
				// EndReceive is one-way; give it time to leave before the channel closes.
				await Task.Delay(500);
				return 0;
			}
			finally
			{
				sink.Stop();
			}
		}

		static DataValue Value(int sinkId, string text, DateTime timestamp)
		{
			uint status = 0;
			if (text.EndsWith("?")) { status = 0x40000000; text = text[..^1]; }
			else if (text.EndsWith("!")) { status = 0x80000000; text = text[..^1]; }
			object value = double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? d : text;
			return new DataValue(sinkId, value, timestamp.Ticks, status);
		}

		static async Task<int> Project(ClientChannelFactory channels, Guid serviceId, string command, string file, ILookup<string, string> options)
		{
			var format = options["format"].FirstOrDefault();
			var password = options["password"].FirstOrDefault();
			var channel = channels.CreateChannel("Platform project", serviceId, IPAddress.Loopback, null, new NullLogger(), 60000);
			channel.Start();
			try
			{
				async Task<T> Call<T>(ProjectServiceOperations op, byte[] request) =>
					Serializer.Deserialize<T>(await channel.SendAndReceiveAsync(Common.IPC.Contracts.Common.TargetIdProject, (ushort)op, request).WaitAsync(Timeout));

				if (command == "download")
				{
					byte[] content;
					if (format == null)
						content = (await Call<DownloadProjectResponse>(ProjectServiceOperations.DownloadProject, Serializer.Serialize(new DownloadProjectRequest()))).Content;
					else
					{
						var response = await Call<DownloadProjectFormatResponse>(ProjectServiceOperations.DownloadProjectFormat, Serializer.Serialize(new DownloadProjectFormatRequest
						{
							FormatVersion = format, NetworkHostOption = ProjectFormatTypes.NetworkHostOptionType.Retain, EncryptionPassword = password,
							EncryptionOption = password == null ? ProjectFormatTypes.EncryptionOptionType.NoEncryption : ProjectFormatTypes.EncryptionOptionType.PasswordEncryption
						}));
						// The format's content is a ModuleProject whose content is the project JSON (or its encryption).
						content = response.Content == null ? null : Serializer.Deserialize<ModuleProject>(response.Content).Content;
					}
					if (content == null)
					{
						Console.Error.WriteLine("No project returned");
						return 1;
					}
					File.WriteAllBytes(file, content);
					Console.WriteLine($"{file}: {content.Length} bytes");
					return 0;
				}

				var bytes = File.ReadAllBytes(file);
				if (format == null)
				{
					var result = await Call<UploadProjectResponse>(ProjectServiceOperations.UploadProject, Serializer.Serialize(new UploadProjectRequest { Content = bytes }));
					Console.WriteLine($"result: {result?.Result?.ResultCode} {result?.Result?.Message}");
					return result?.Result?.ResultCode == 0 ? 0 : 1;
				}
				// The connector takes the content wrapped in a ModuleProject, as download returns it.
				var formatResult = await Call<UploadProjectFormatResponse>(ProjectServiceOperations.UploadProjectFormat, Serializer.Serialize(new UploadProjectFormatRequest
				{
					Content = Serializer.Serialize(new ModuleProject { Content = bytes }), ReplaceExisting = options.Contains("replace"), DecryptionPassword = password
				}));
				Console.WriteLine($"result: {formatResult?.Result?.ResultCode}");
				foreach (var pair in formatResult?.TopicIdMap ?? new Dictionary<int, int>())
					Console.WriteLine($"topic {pair.Key} -> {pair.Value} {formatResult.TopicNameMap?.GetValueOrDefault(pair.Key)}");
				return formatResult?.Result?.ResultCode == 0 ? 0 : 1;
			}
			finally
			{
				channel.Stop();
			}
		}

		/// <summary>
		/// Receives the connector's acknowledgements of written transactions.
		/// </summary>
		class SinkClient : IDataSinkClient
		{
			public readonly System.Threading.Channels.Channel<(int, List<DataValue>)> Acks = System.Threading.Channels.Channel.CreateUnbounded<(int, List<DataValue>)>();

			public void OnChannelConnected(IChannel channel) { }
			public void OnChannelDisconnected(IChannel channel) { }
			public void KeepAlive() { }
			public Task AckWriteTransaction(uint transactionId, int resultCode) => Acks.Writer.WriteAsync((resultCode, null)).AsTask();
			public Task AckWriteTransactionWithValues(uint transactionId, int resultCode, List<DataValue> returnValues) => Acks.Writer.WriteAsync((resultCode, returnValues)).AsTask();
			public Task NackWriteTransaction(uint transactionId, int resultCode) => Acks.Writer.WriteAsync((resultCode, null)).AsTask();
		}
	}
}
