/*
 * Serves the settings target over IPC. The target-level dispatcher hands it a channel, a route and
 * a payload, and it picks a handler by the route's operation ID. The only handled operation reads
 * the settings from the injected service and sends them back on the same route, so the reply
 * reaches the caller that made the request. Nothing is kept per channel, so the connect and
 * disconnect hooks are empty.
 */
using Alrenex.Talvivex.Common.IPC;
using Alrenex.Talvivex.Common.IPC.Contracts;
using Alrenex.Talvivex.Connector.CSV.Api.Interfaces;
using Alrenex.Talvivex.Connector.CSV.IPC.Contracts;
using Alrenex.Talvivex.Connector.CSV.IPC.Contracts.SettingsRequests;
using System;
using System.Threading.Tasks;

namespace Alrenex.Talvivex.Connector.CSV.IPC.Server
{
    public class SettingsServiceDispatch : IOperationDispatchConcurrent
    {
        private ISettingsService _service;

        public SettingsServiceDispatch(ISettingsService service)
        {
            _service = service;
        }

        public async Task<int> DispatchToOperation(IChannel stream, RpcRoute route, byte[] payload)
        {
            switch (route.OperationId)
            {
                case CommonCSV.OpIdGetSettings:
                    var requestGetSettings = Serializer.Deserialize<GetSettingsRequest>(payload);
                    var responseGetSettings = new GetSettingsResponse()
                    {
                        Settings = await _service.GetSettingsAsync()
                    };
                    // The service call is awaited before this point, so the reply goes out only
                    // after the settings have been read.
                    var bytesGetSettings = Serializer.Serialize(responseGetSettings);
                    stream.Send(route, bytesGetSettings);
                    break;
                default:
                    // An unknown operation ID sends no reply, and the exception goes back to the
                    // caller.
                    throw new InvalidOperationException("Unexpected operation Id " + route.OperationId.ToString());
            }

            return 0;
        }

        public void OnChannelConnected(IChannel channel)
        { }
        public void OnChannelDisconnected(IChannel channel)
        { }
    }
}
