/*
 * Handles topic requests by matching route.OperationId to a case, deserializing the payload into
 * that operation's request type, awaiting the matching ITopicService call, wrapping the result in
 * a response object, then serializing it and sending it back on the same route. The only state is
 * the injected service, which every call shares. The channel hooks do nothing. A bad payload or an
 * unknown id ends in an exception, and nothing is sent back.
 */
using Alrenex.Talvivex.Common.IPC;
using Alrenex.Talvivex.Common.IPC.Contracts;
using Alrenex.Talvivex.Connector.CSV.Api.Interfaces;
using Alrenex.Talvivex.Connector.CSV.IPC.Contracts;
using Alrenex.Talvivex.Connector.CSV.IPC.Contracts.TopicRequests;
using System;
using System.Threading.Tasks;

namespace Alrenex.Talvivex.Connector.CSV.IPC.Server
{
    /// <summary>
    /// Serves topic queries, edits, cloning and JSON import and export for the topic target.
    /// </summary>
    public class TopicServiceDispatch : IOperationDispatchConcurrent
    {
        /// <summary>
        /// This is the dispatcher's only state, and all concurrent dispatches use it without extra
        /// locking, so any thread safety has to come from the service itself.
        /// </summary>
        private ITopicService _service;

        /// <summary>
        /// The service is stored without a null check, so a null argument shows up only as a
        /// NullReferenceException on the first dispatched call.
        /// </summary>
        public TopicServiceDispatch(ITopicService service)
        {
            _service = service;
        }

        /// <summary>
        /// Operation ids are not in sequence (10 comes before 5 in the switch, and 6 to 9 are
        /// absent); each must match the client's numbering.
        /// </summary>
        public async Task<int> DispatchToOperation(IChannel stream, RpcRoute route, byte[] payload)
        {
            // If deserializing throws in any case, the service is never called and no reply is
            // sent for that request.
            switch (route.OperationId)
            {
                case CommonCSV.OperationIdGetTopics:
                    var requestGetTopics = Serializer.Deserialize<GetTopicsRequest>(payload);
                    var responseGetTopics = new GetTopicsResponse()
                    {
                        Topics = await _service.GetTopicsAsync()
                    };
                    var bytesGetTopics = Serializer.Serialize(responseGetTopics);
                    stream.Send(route, bytesGetTopics);
                    break;
                // The id is passed on exactly as received. What the reply holds for an id that
                // matches no topic depends only on what the service returns.
                case CommonCSV.OperationIdGetTopicById:
                    var requestById = Serializer.Deserialize<GetTopicByIdRequest>(payload);
                    var responseGetById = new GetTopicByIdResponse()
                    {
                        Topic = await _service.GetTopicByIdAsync(requestById.Id)
                    };
                    var bytesGetById = Serializer.Serialize(responseGetById);
                    stream.Send(route, bytesGetById);
                    break;
                // The reply carries the topic the service returns, not the one sent in, so the
                // client sees any values the service fills in or changes.
                case CommonCSV.OperationIdAddTopic:
                    var requestAdd = Serializer.Deserialize<AddTopicRequest>(payload);
                    var responseAdd = new AddTopicResponse()
                    {
                        Topic = await _service.AddTopicAsync(requestAdd.Topic)
                    };
                    var bytesAdd = Serializer.Serialize(responseAdd);
                    stream.Send(route, bytesAdd);
                    break;
                // The request field is Topic but the response field is UpdatedTopic, and both
                // sides of the contract must use these exact names.
                case CommonCSV.OperationIdUpdateTopic:
                    var requestUpdate = Serializer.Deserialize<UpdateTopicRequest>(payload);
                    var responseUpdate = new UpdateTopicResponse()
                    {
                        UpdatedTopic = await _service.UpdateTopicAsync(requestUpdate.Topic)
                    };
                    var bytesUpdate = Serializer.Serialize(responseUpdate);
                    stream.Send(route, bytesUpdate);
                    break;
                // Id 10 is clone; it takes a topic id and returns the new copy.
                case CommonCSV.OperationIdCloneTopic:
                    // This request names its id field TopicId, unlike the Id field that the
                    // get-by-id and remove requests use.
                    var requestClone = Serializer.Deserialize<CloneTopicRequest>(payload);
                    var responseClone = new CloneTopicResponse()
                    {
                        ClonedTopic = await _service.CloneTopicAsync(requestClone.TopicId)
                    };
                    var bytesClone = Serializer.Serialize(responseClone);
                    stream.Send(route, bytesClone);
                    break;
                // A false result is still sent as a normal reply. Only an exception from the
                // service skips the reply.
                case CommonCSV.OperationIdRemoveTopic:
                    var requestRemove = Serializer.Deserialize<RemoveTopicRequest>(payload);
                    var responseRemove = new RemoveTopicResponse()
                    {
                        Success = await _service.RemoveTopicAsync(requestRemove.Id)
                    };
                    var bytesRemove = Serializer.Serialize(responseRemove);
                    stream.Send(route, bytesRemove);
                    break;
                // The JSON text and the id filter both go to the service unchanged, and any
                // parsing or filtering happens there.
                case CommonCSV.OperationIdImportTopics:
                    // Import and export continue without the captured context, so code after the
                    // await cannot rely on being back on the original thread.
                    var requestImport = Serializer.Deserialize<ImportTopicJsonRequest>(payload);
                    var responseImport = new ImportTopicJsonResponse()
                    {
                        Topics = await _service.ImportTopicsFromJsonAsync(
                            requestImport.Json, requestImport.TopicIdFilter).ConfigureAwait(false)
                    };
                    var bytesImport = Serializer.Serialize(responseImport);
                    stream.Send(route, bytesImport);
                    break;
                // The requested ids go to the service as they are, and the JSON string it returns
                // is sent back without any change.
                case CommonCSV.OperationIdExportTopics:
                    var requestExport = Serializer.Deserialize<ExportTopicJsonRequest>(payload);
                    var responseExport = new ExportTopicJsonResponse()
                    {
                        Json = await _service.ExportTopicsToJsonAsync(requestExport.TopicIds).ConfigureAwait(false)
                    };
                    var bytesExport = Serializer.Serialize(responseExport);
                    stream.Send(route, bytesExport);
                    break;
                default:
                    // An unknown operation id throws rather than replying, the same as the other
                    // dispatches.
                    throw new InvalidOperationException("Unexpected operation Id " + route.OperationId.ToString());
            }

            // Always zero; callers get the result only through the message sent on the channel.
            return 0;
        }

        /// <summary>
        /// These hooks are empty because the dispatcher keeps no per-channel data, so opening or
        /// closing a channel has no effect here.
        /// </summary>
        public void OnChannelConnected(IChannel channel)
        { }
        public void OnChannelDisconnected(IChannel channel)
        { }
    }
}
