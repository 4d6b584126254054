/*
 * Two dispatchers route incoming RPC payloads to an IStatusProvider according to the route's
 * operation id. Each handled case deserializes the request, awaits the provider, serializes the
 * response and sends it back on the same channel with the same route. Both return 0 once that
 * reply is sent, and an unknown operation id throws. They differ only in channel events:
 * StatusProviderDispatch forwards connect and disconnect to the provider, while
 * StatusProviderDispatchConcurrent ignores them.
 */
using System;
using System.Threading.Tasks;
using Alrenex.Talvivex.Common.IPC.Contracts;
using Alrenex.Talvivex.Common.IPC.Contracts.StatusProviderRequests;

namespace Alrenex.Talvivex.Common.IPC.Server
{
    public class StatusProviderDispatch : IOperationDispatchConcurrent
    {
        /// <summary>
        /// The provider that answers every request; it is set once in the constructor and is not
        /// checked for null.
        /// </summary>
        private IStatusProvider _statusProviderService;
        public StatusProviderDispatch(IStatusProvider statusProviderService)
        {
            _statusProviderService = statusProviderService;
        }

        /// <summary>
        /// The incoming route object is passed unchanged to Send, so the reply goes back under the
        /// same route and operation id as the request.
        /// </summary>
        public async Task<int> DispatchToOperation(IChannel stream, RpcRoute route, byte[] payload)
        {
            switch (route.OperationId)
            {
                case (ushort)StatusProviderRpcOps.GetStatusRpcOp:
                {
                    // The request's statusNodeId chooses which status the provider returns.
                    var requestMsg = Serializer.Deserialize<GetStatusRequest>(payload);
                    GetStatusResponse response = new GetStatusResponse
                    {
                        Status = await _statusProviderService.GetStatusAsync(requestMsg.statusNodeId),
                    };
                    var buffer = Serializer.Serialize<GetStatusResponse>(response);
                    // Send is called only after the provider's awaited call has completed, so one
                    // reply is sent per handled request.
                    stream.Send(route, buffer);
                    break;
                }
                case (ushort)StatusProviderRpcOps.SetStreamingOptionsRpcOp:
                {
                    // The channel itself is passed to the provider along with the requested
                    // options. The options the provider returns, rather than the requested ones,
                    // go into the response.
                    var requestMsg = Serializer.Deserialize<SetStreamingOptionsRequest>(payload);
                    SetStreamingOptionsResponse response = new SetStreamingOptionsResponse
                    {
                        options = await _statusProviderService.SetStreamingOptionsAsync(stream, requestMsg.options),
                    };
                    var buffer = Serializer.Serialize<SetStreamingOptionsResponse>(response);
                    stream.Send(route, buffer);
                    break;
                }
                // No reply is sent for an unknown id; the InvalidOperationException reaches the
                // caller of DispatchToOperation instead.
                default:
                    await Task.FromResult(0);
                    throw new InvalidOperationException($"Unexpected operation Id {route.OperationId}");
            }

            return 0;
        }

        public void OnChannelConnected(IChannel channel)
        {
            // Connect and disconnect are reported to the same provider instance that serves the
            // requests, so it can key per-channel state on the channel object.
            _statusProviderService.OnStatusProviderConnected(channel);
        }
        public void OnChannelDisconnected(IChannel channel)
        {
            _statusProviderService.OnStatusProviderDisconnected(channel);
        }
    }



    /// <summary>
    /// Handles requests exactly as StatusProviderDispatch does, but never passes channel connect or
    /// disconnect events to the provider.
    /// </summary>
    public class StatusProviderDispatchConcurrent : IOperationDispatchConcurrent
    {
        private IStatusProvider _statusProviderService;
        public StatusProviderDispatchConcurrent(IStatusProvider statusProviderService)
        {
            _statusProviderService = statusProviderService;
        }

        public void OnChannelConnected(IChannel channel) { }
        public void OnChannelDisconnected(IChannel channel) { }

        public async Task<int> DispatchToOperation(IChannel stream, RpcRoute route, byte[] payload)
        {
            switch (route.OperationId)
            {
                case (ushort)StatusProviderRpcOps.GetStatusRpcOp:
                {
                    var requestMsg = Serializer.Deserialize<GetStatusRequest>(payload);
                    GetStatusResponse response = new GetStatusResponse
                    {
                        Status = await _statusProviderService.GetStatusAsync(requestMsg.statusNodeId),
                    };
                    var buffer = Serializer.Serialize<GetStatusResponse>(response);
                    stream.Send(route, buffer);
                    break;
                }
                case (ushort)StatusProviderRpcOps.SetStreamingOptionsRpcOp:
                {
                    var requestMsg = Serializer.Deserialize<SetStreamingOptionsRequest>(payload);
                    SetStreamingOptionsResponse response = new SetStreamingOptionsResponse
                    {
                        options = await _statusProviderService.SetStreamingOptionsAsync(stream, requestMsg.options),
                    };
                    var buffer = Serializer.Serialize<SetStreamingOptionsResponse>(response);
                    stream.Send(route, buffer);
                    break;
                }
                default:
                    await Task.FromResult(0);
                    throw new InvalidOperationException($"Unexpected operation Id {route.OperationId}");
            }

            return 0;
        }
    }
}
