/*
 * Manages Topic records through an injected channel. Every method follows the same round trip. It
 * builds a request object from its arguments and serializes it, then sends it with the Topics
 * service code and an operation code from GetTopicsRequestTypes. It awaits the reply bytes,
 * deserializes them into the matching response type and returns one member of it. A null response
 * maps to null, or to false for removal. Only the export and import calls add
 * ConfigureAwait(false); the others keep the default await behaviour.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Alrenex.Talvivex.Common.IPC;
using Alrenex.Talvivex.Common.IPC.Contracts;
using Alrenex.Talvivex.Connector.CSV.IPC.Contracts;
using Alrenex.Talvivex.Connector.CSV.IPC.Contracts.TopicRequests;

namespace Alrenex.Talvivex.Connector.CSV.IPC.Client
{
    public class TopicsRpc : ITopicsRpc
    {
        /// <summary>
        /// Shared by every operation; set only in the constructor.
        /// </summary>
        private IChannel _channel;

        public TopicsRpc(IChannel channel)
        {
            this._channel = channel;
        }

        public async Task<List<Topic>> GetTopics()
        {
            // Empty request: the operation code alone asks for the full topic list.
            byte[] requestPayload = Serializer.Serialize(new GetTopicsRequest());
            GetTopicsResponse response = Serializer.Deserialize<GetTopicsResponse>(
                await _channel.SendAndReceiveAsync(
                    (ushort)CSVConnectorServiceTypes.Topics,
                    (ushort)GetTopicsRequestTypes.GetTopics,
                    requestPayload
                )
            );
            if (response != null)
            {
                return response.Topics;
            }
            return null;
        }

        public async Task<Topic> GetTopicById(int id)
        {
            byte[] requestPayload = Serializer.Serialize(new GetTopicByIdRequest { Id = id });
            GetTopicByIdResponse response = Serializer.Deserialize<GetTopicByIdResponse>(
                await _channel.SendAndReceiveAsync(
                    (ushort)CSVConnectorServiceTypes.Topics,
                    (ushort)GetTopicsRequestTypes.GetTopicById,
                    requestPayload
                )
            );
            // A null from the deserializer and a null Topic inside the response both reach the
            // caller as null.
            if (response != null)
            {
                return response.Topic;
            }
            return null;
        }

        public async Task<Topic> AddTopic(Topic topic)
        {
            // The whole Topic is sent, but the result is read from the reply, not the argument.
            // Any change made on the other side therefore appears only in the returned object.
            byte[] requestPayload = Serializer.Serialize(new AddTopicRequest { Topic = topic });
            AddTopicResponse response = Serializer.Deserialize<AddTopicResponse>(
                await _channel.SendAndReceiveAsync(
                    (ushort)CSVConnectorServiceTypes.Topics,
                    (ushort)GetTopicsRequestTypes.AddTopic,
                    requestPayload
                )
            );
            if (response != null)
            {
                return response.Topic;
            }
            return null;
        }

        public async Task<Topic> UpdateTopic(Topic topic)
        {
            byte[] requestPayload = Serializer.Serialize(new UpdateTopicRequest { Topic = topic });
            UpdateTopicResponse response = Serializer.Deserialize<UpdateTopicResponse>(
                await _channel.SendAndReceiveAsync(
                    (ushort)CSVConnectorServiceTypes.Topics,
                    (ushort)GetTopicsRequestTypes.UpdateTopic,
                    requestPayload
                )
            );
            if (response != null)
            {
                return response.UpdatedTopic;
            }
            return null;
        }

        public async Task<Topic> CloneTopic(int topicId)
        {
            // Only the source id travels, so the copy is produced on the other side and returned
            // as ClonedTopic.
            byte[] requestPayload = Serializer.Serialize(new CloneTopicRequest { TopicId = topicId });
            CloneTopicResponse response = Serializer.Deserialize<CloneTopicResponse>(
                await _channel.SendAndReceiveAsync(
                    (ushort)CSVConnectorServiceTypes.Topics,
                    (ushort)GetTopicsRequestTypes.CloneTopic,
                    requestPayload
                )
            );
            if (response != null)
            {
                return response.ClonedTopic;
            }
            return null;
        }

        public async Task<bool> RemoveTopic(int id)
        {
            byte[] requestPayload = Serializer.Serialize(new RemoveTopicRequest { Id = id });
            RemoveTopicResponse response = Serializer.Deserialize<RemoveTopicResponse>(
                await _channel.SendAndReceiveAsync(
                    (ushort)CSVConnectorServiceTypes.Topics,
                    (ushort)GetTopicsRequestTypes.RemoveTopic,
                    requestPayload
                )
            );
            // False covers both a null response and a reply whose Success flag is false, so the
            // two cases look the same to the caller.
            return (response != null) && response.Success;
        }

        public async Task<string> ExportTopicsToJsonAsync(int[] topicIds)
        {
            // Ids are sent as an array and the JSON text comes back as one string;
            // ConfigureAwait(false) lets the continuation run without the captured context.
            byte[] requestPayload = Serializer.Serialize(new ExportTopicJsonRequest { TopicIds = topicIds });
            var response = Serializer.Deserialize<ExportTopicJsonResponse>(
                await _channel.SendAndReceiveAsync(
                    (ushort)CSVConnectorServiceTypes.Topics,
                    (ushort)GetTopicsRequestTypes.ExportTopics,
                    requestPayload
                ).ConfigureAwait(false)
            );

            if (response != null)
            {
                return response.Json;
            }
            return null;
        }

        public async Task<List<Topic>> ImportTopicsFromJsonAsync(string json, List<int> topicIdFilter)
        {
            // The JSON text and the id filter travel together; the reply's Topics list is returned
            // as is, or null when the response deserializes to null.
            byte[] requestPayload = Serializer.Serialize(new ImportTopicJsonRequest { Json = json, TopicIdFilter = topicIdFilter });
            var response = Serializer.Deserialize<ImportTopicJsonResponse>(
                await _channel.SendAndReceiveAsync(
                    (ushort)CSVConnectorServiceTypes.Topics,
                    (ushort)GetTopicsRequestTypes.ImportTopics,
                    requestPayload
                ).ConfigureAwait(false)
            );

            if (response != null)
            {
                return response.Topics;
            }
            return null;
        }
    }
}
