/*
 * Serves one RPC target by switching on the route's operation id. Each case deserializes its own
 * request type from the payload, calls or awaits the matching IDataTerminal member, and serializes
 * a response object. That response is sent back on the incoming route. The channel connect and
 * disconnect hooks do nothing, so the only state is the injected terminal. An unknown id throws
 * before anything is sent, and a sent reply is always followed by a return of 0.
 */
using System;
using System.Threading.Tasks;

using Alrenex.Talvivex.Common.IPC.Contracts;
using Alrenex.Talvivex.Common.IPC.Contracts.DataTerminalRequests;

namespace Alrenex.Talvivex.Common.IPC.Server
{
    /// <summary>
    /// Routes data terminal requests (target Common.TargetIdDataTerminal) to IDataTerminal and
    /// replies on the same route.
    /// </summary>
    public class DataTerminalDispatch : IOperationDispatchConcurrent
    {
        /// <summary>
        /// Set once by the constructor and used by every dispatched request; the class adds no
        /// locking around it.
        /// </summary>
        IDataTerminal _dataTerminal;

        public DataTerminalDispatch(IDataTerminal dataTerminal)
        {
            _dataTerminal = dataTerminal;
        }

        public void OnChannelConnected(IChannel channel)
        {
        }

        public void OnChannelDisconnected(IChannel channel)
        {
        }

        /// <summary>
        /// payload holds the serialized request and stream is where the reply goes. Exceptions from
        /// deserialization or from the terminal propagate to the caller, and no reply is sent.
        /// </summary>
        public async Task<int> DispatchToOperation(IChannel stream, RpcRoute route, byte[] payload)
        {
            byte[] response;
            switch (route.OperationId)
            {
                case Contracts.Common.DataTerminalOpIdGetTopic:
                {
                    var request = Serializer.Deserialize<GetTopicRequest>(payload);
                    response = Serializer.Serialize(new GetTopicResponse { Topic = await _dataTerminal.GetTopicAsync(request.TopicId) });
                    break;
                }
                case Contracts.Common.DataTerminalOpIdGetTopics:
                {
                    var request = Serializer.Deserialize<GetTopicsRequest>(payload);
                    response = Serializer.Serialize(new GetTopicsResponse { Topics = await _dataTerminal.GetTopicsAsync(request.AccessFilter, request.TopicIdFilter) });
                    break;
                }
                case Contracts.Common.DataTerminalOpIdGetTopicCount:
                {
                    var request = Serializer.Deserialize<GetTopicCountRequest>(payload);
                    response = Serializer.Serialize(new GetTopicCountResponse { TopicCount = await _dataTerminal.GetTopicCountAsync(request.AccessFilter) });
                    break;
                }
                case Contracts.Common.DataTerminalOpIdGetTags:
                {
                    var request = Serializer.Deserialize<GetTagsRequest>(payload);
                    response = Serializer.Serialize(new GetTagsResponse { TopicsWithDataPoints = await _dataTerminal.GetTagsAsync(request.topicIds) });
                    break;
                }
                case Contracts.Common.DataTerminalOpIdValidateTopics:
                {
                    var request = Serializer.Deserialize<ValidateTopicsRequest>(payload);
                    response = Serializer.Serialize(new ValidateTopicsResponse { Result = await _dataTerminal.ValidateTopicsAsync(request.Topics, request.RequiredAccess, request.Credentials) });
                    break;
                }
                // KeepAlive is synchronous. The reply is an empty KeepAliveResponse that only
                // confirms the request was handled.
                case Contracts.Common.DataTerminalOpIdKeepAlive:
                {
                    var request = Serializer.Deserialize<KeepAliveRequest>(payload);
                    _dataTerminal.KeepAlive(request.ActiveState);
                    response = Serializer.Serialize(new KeepAliveResponse());
                    break;
                }
                // This case needs no request body, so the payload is ignored for this id.
                case Contracts.Common.DataTerminalOpIdGetVersion:
                    response = Serializer.Serialize(new GetVersionResponse { ModuleVersion = _dataTerminal.GetModuleVersion(), ProtocolVersion = _dataTerminal.GetProtocolVersion() });
                    break;
                // Passes the twelve request fields straight through and returns only the boolean
                // result in the response.
                case Contracts.Common.DataTerminalOpIdApplyTelemetrySettings:
                {
                    var request = Serializer.Deserialize<ApplyTelemetrySettingsRequest>(payload);
                    response = Serializer.Serialize(new ApplyTelemetrySettingsResponse
                    {
                        Success = _dataTerminal.ApplyTelemetrySettings(request.ServiceInstanceNamePrefix, request.IsTracingEnabled, request.IsMeteringEnabled, request.IsLoggingEnabled,
                            request.EndpointUrl, request.Protocol, request.MetricsExportIntervalMilliseconds, request.AuthenticationScheme, request.Username, request.Password, request.ApiKeyHeaderName, request.ApiKey)
                    });
                    break;
                }
                // Unknown ids throw instead of replying, so no response leaves this method for
                // them.
                default:
                    throw new InvalidOperationException($"Unexpected operation Id {route.OperationId}");
            }
            // Every handled case reaches this single send, and the reply goes out on the same
            // route as the request.
            stream.Send(route, response);
            return 0;
        }
    }
}
