/*
 * A client proxy for topic, tag and access queries to the data terminal target, over a channel it
 * creates and starts in its constructor. Each async query serializes a request object, awaits
 * SendAndReceiveAsync with the terminal target and an operation id, deserializes the matching
 * response type, and returns one field of it. When deserialization yields null, the query returns
 * null, or 0 for the count. The class has no method for messages pushed by the other side, and no
 * member of it stops the channel.
 */
using Alrenex.Talvivex.Common.IPC.Contracts;
using Alrenex.Talvivex.Common.IPC.Contracts.DataTerminalRequests;
using Alrenex.Talvivex.Common.Interfaces;
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;

namespace Alrenex.Talvivex.Common.IPC.Client
{
    /// <summary>
    /// DataTerminalRpc
    /// </summary>
    public class DataTerminalRpc : IDataTerminalRpc
    {
        private IOperationDispatchConcurrent _dataTerminalDispatch;
        private ILogger _logger;
        /// <summary>
        /// Created once in the constructor and shared by every query method, so all requests go
        /// through the same connection.
        /// </summary>
        private IChannel _channel;

        /// <summary>
        /// The name, instance id and address go only to the channel factory, and both timeouts are
        /// the ClientTcpStream defaults.
        /// </summary>
        public DataTerminalRpc(string name, IChannelFactory channelFactory, Guid serviceInstanceId, IPAddress ipAddress, IOperationDispatchConcurrent dataTerminalDispatch, ILogger logger)
        {
            _logger = logger;
            _dataTerminalDispatch = dataTerminalDispatch;
            // The dispatch object is stored but not given to the channel.
            _channel = channelFactory.CreateChannel(name, serviceInstanceId, ipAddress, null, logger, ClientTcpStream.DefaultReceiveTimeout, ClientTcpStream.DefaultConnectTimeoutMillisecs);
            // Constructing the object also starts its channel, so unlike DataSourceRpc there is no
            // separate Start call before sending queries.
            _channel.Start();
        }

        /// <summary>
        /// GetTopicsAsync
        /// </summary>
        /// <param name="accessFilter"></param>
        /// <returns></returns>
        public async Task<DataTopicCollection> GetTopicsAsync(DataTopicAccessFilterType accessFilter)
        { 
            byte[] payload = Serializer.Serialize(new GetTopicsRequest()
                                                  { AccessFilter = accessFilter});
            // Target 1 serves topic queries: operation 2 lists topics, 3 counts them, 4 returns
            // tags and 7 validates access.
            byte[] responsePayload = await _channel.SendAndReceiveAsync(
                Contracts.Common.TargetIdDataTerminal,  
                Contracts.Common.DataTerminalOpIdGetTopics, 
                payload);

            GetTopicsResponse response = Serializer.Deserialize<GetTopicsResponse>(responsePayload);

            // A null response gives a null collection rather than an empty one, so callers must
            // check before iterating.
            if (response != null)
            {
                return response.Topics;
            }

            return null;
        }

        /// <summary>
        /// GetTopicCountAsync
        /// </summary>
        /// <param name="accessFilter"></param>
        /// <returns></returns>
        public async Task<int> GetTopicCountAsync(DataTopicAccessFilterType accessFilter)
        {
            // Takes the same access filter as GetTopicsAsync but has its own request and response
            // types and operation id.
            byte[] payload = Serializer.Serialize(new GetTopicCountRequest()
                                                  { AccessFilter = accessFilter});

            byte[] responsePayload = await _channel.SendAndReceiveAsync(
                Contracts.Common.TargetIdDataTerminal, 
                Contracts.Common.DataTerminalOpIdGetTopicCount, 
                payload);

            GetTopicCountResponse response = Serializer.Deserialize<GetTopicCountResponse>(responsePayload);

            // If no response arrives, the count is 0 and cannot be told apart from a real count of
            // zero.
            if (response != null)
            {
                return response.TopicCount;
            }

            return 0;
        }

        /// <summary>
        /// GetTagsAsync
        /// </summary>
        /// <param name="topicIds"></param>
        /// <returns></returns>
        public async Task<DataTopicCollection> GetTagsAsync(List<int> topicIds)
        {
            // Matches DataSourceRpc.GetTags step for step, so a change to the tag request or
            // response type affects both.
            byte[] payload = Serializer.Serialize(new GetTagsRequest()
                                                  { topicIds = topicIds});
            byte[] responsePayload = await _channel.SendAndReceiveAsync(
                Contracts.Common.TargetIdDataTerminal, 
                Contracts.Common.DataTerminalOpIdGetTags, 
                payload);

            GetTagsResponse response = Serializer.Deserialize<GetTagsResponse>(responsePayload);

            // As in GetTopicsAsync, a null response becomes a null result, not an exception.
            if (response != null)
            {
                return response.TopicsWithDataPoints;
            }

            return null;
        }

        /// <summary>
        /// GetDataPointsAsync
        /// </summary>
        /// <param name="topicId"></param>
        /// <returns></returns>
        public Task<DataPointCollection> GetDataPointsAsync(int topicId)
        {
            // Always throws; callers must not rely on this member.
            throw new NotSupportedException();
        }


        /// <summary>
        /// Checks the credentials against the required access for each topic. A null response
        /// returns null, not a failed result.
        /// </summary>
        public async Task<DataTerminalValidationResult> ValidateTopicsAsync(List<DataTerminalCredentials> credentials, DataTopic.AccessType requiredAccess, List<SubscriptionTopic> topics)
        {
            // The credentials, required access and topics are sent unchanged in one request;
            // nothing is checked or filtered on this side.
            byte[] payload = Serializer.Serialize(new ValidateTopicsRequest()
                                                  { Credentials = credentials, 
                                                      RequiredAccess = requiredAccess,
                                                      Topics =  topics});

            byte[] responsePayload = await _channel.SendAndReceiveAsync(
                Contracts.Common.TargetIdDataTerminal, 
                Contracts.Common.DataTerminalOpIdValidateTopics, 
                payload);

            ValidateTopicsResponse response = Serializer.Deserialize<ValidateTopicsResponse>(responsePayload);

            // Only a null response is turned into null here; any non-null result, whether it
            // passes or fails validation, is returned as received, so callers must tell null apart
            // from a failed result.
            if (response != null)
            {
                return response.Result;  
            }

            return null;
        }
    }
}
