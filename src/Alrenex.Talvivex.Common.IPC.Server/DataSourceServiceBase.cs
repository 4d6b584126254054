using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Alrenex.Talvivex.Common.Interfaces;
using System.Diagnostics;
using Alrenex.Talvivex.Common.IPC.Contracts;

namespace Alrenex.Talvivex.Common.IPC.Server
{
    public abstract class DataSourceServiceBase : IDataSource, IDataPublisher, IDisposable
    {
        private const int KeepAliveWarningTimeoutSecs = 120;
        private const int KeepAliveExpiredTimeoutSecs = 1800;

        private readonly ILogger _logger;
        private readonly IActivityFactory? _activityFactory;
        private readonly object _subscriberLock;
        private readonly Dictionary<Guid, HashSet<Guid>> _subscriberIdToSubscriptionIds;
        private readonly Dictionary<Guid, Subscription> _subscriptionIdToSubscription;
        private readonly HashSet<Guid> _pendingInitialDataSubscriptions;
        private readonly TopicReferenceCounters _topicRefs;
        private readonly Dictionary<Guid, List<SubscriptionTag>> _subscriptionIdToTagIds;
        private readonly Dictionary<int, TagSubscriptionCache> _tagIdToSubscriptions;
        private readonly Dictionary<int, HashSet<Guid>> _topicIdToSubscriptionIds;
        private readonly Dictionary<Guid, SubscribedTopics> _subscriptionIdToTopics;
        private readonly Dictionary<uint, ChannelSubscriptions> _channelIdToSubscriptionIds;
        private readonly Dictionary<Guid, ChannelSubscriptions> _subscriptionIdToChannel;
        private readonly bool _compareValues;
        private System.Timers.Timer _keepAliveTimer;

        /// <summary>
        /// Activate the topics for the data source
        /// The values for the topics should become available as data change notifications
        /// It's the responsibility of the derived class to notify the base class 
        /// of the state of each topic via SetTopicState
        /// </summary>
        /// <param name="credentials"></param>
        /// <param name="topics"></param>
        protected abstract void ActivateTopics(List<DataTerminalCredentials> credentials, List<SubscriptionTopic> topics);

        /// <summary>
        /// Validate the required topics
        /// Only called when all the new topics are being subscribed to for the first time
        /// (if the topic is already active you can activate it and be sure that validation 
        /// has previously succeeded)
        /// </summary>
        /// <param name="credentials"></param>
        /// <param name="topics"></param>
        /// <returns></returns>
        protected abstract bool ValidateTopics(List<DataTerminalCredentials> credentials, List<SubscriptionTopic> topics);

        /// <summary>
        /// Deactivate the topics for the data source
        /// </summary>
        /// <param name="topicIds"></param>
        protected abstract void DeactivateTopics(List<int> topicIds);

        private class Subscription
        {
            public Subscription(string subscriptionName, Guid subscriptionId, Guid subscriberId)
            {
                SubscriptionName = subscriptionName;
                SubscriptionId = subscriptionId;
                SubscriberId = subscriberId;
                IsActive = false;
                LastKeepAliveUtc = DateTime.UtcNow;
                PendingTopicStates = new Dictionary<int, TopicStatus>();
            }

            public string SubscriptionName;
            public Guid SubscriptionId;
            public Guid SubscriberId;
            public bool IsActive;

            public DataTerminalStatusType? PendingState;
            public Dictionary<int, TopicStatus> PendingTopicStates;
            public string? PendingStatusMessage;

            public DateTime LastKeepAliveUtc;
            public bool KeepAliveWarningIssued;
            public bool IsStale;
        }

        /// <summary>
        /// Latest value per tag plus the subscriptions holding that tag. HasValue is separate
        /// because ClearValue nulls the cached object.
        /// </summary>
        private class TagSubscriptionCache
        {
            private ValueObject _cachedValue;
            private bool _hasValue;

            public HashSet<Guid> SubscriptionIds;

            public TagSubscriptionCache()
            {
                _cachedValue = new ValueObject();
                SubscriptionIds = new HashSet<Guid>();
            }

            public ValueObject CachedValue
            {
                get
                {
                    return _cachedValue;
                }
                set
                {
                    _cachedValue = value;
                    _hasValue = true;
                }
            }

            public void ClearValue()
            {
                _cachedValue = null;
                _hasValue = false;
            }

            public bool HasValue
            {
                get
                {
                    return _hasValue;
                }
            }
        }

        private class SubscriberValues
        {
            public Subscription Subscription;
            public List<DataValue> Values;

            public SubscriberValues(Subscription subscription)
            {
                Subscription = subscription;
                Values = new List<DataValue>();
            }
        }

        /// <summary>
        /// New topics stay Starting until the derived class reports a state through
        /// SetTopicState.
        /// </summary>
        private class SubscribedTopic
        {
            public int TopicId;
            public DataTerminalStatusType TopicState;

            public SubscribedTopic(int topicId)
            {
                TopicId = topicId;
                TopicState = DataTerminalStatusType.Starting;
            }
        }

        private class SubscribedTopics
        {
            public Dictionary<int, SubscribedTopic> TopicsById;
            public DataTerminalStatusType CollectiveState;

            public SubscribedTopics()
            {
                TopicsById = new Dictionary<int, SubscribedTopic>();
                CollectiveState = DataTerminalStatusType.Starting;
            }
        }

        private class ChannelSubscriptions
        {
            public IChannel Channel;
            public HashSet<Guid> SubscriptionIds;

            public ChannelSubscriptions(IChannel channel)
            {
                Channel = channel;
                SubscriptionIds = new HashSet<Guid>();
            }

        }

        /// <summary>
        /// Construct a DataSourceService object
        /// </summary>
        /// <param name="compareValues">When true an update is not published when the value matches the current value</param>
        /// <param name="logger">A logger implementing the ILogger interface</param>
        public DataSourceServiceBase(bool compareValues, ILogger logger, IActivityFactory? activityFactory)
        {
            _topicRefs = new TopicReferenceCounters();
            _compareValues = compareValues;
            _logger = logger;
            _activityFactory = activityFactory;
            _subscriberLock = new object();
            // Maps topic ID to subscriptions that are listening to that topic
            _topicIdToSubscriptionIds = new Dictionary<int, HashSet<Guid>>();
            // Maps subscription ID to set of subscribed topics
            _subscriptionIdToTopics = new Dictionary<Guid, SubscribedTopics>();
            // Maps subscription handle to Subscription.
            _subscriptionIdToSubscription = new Dictionary<Guid, Subscription>();
            // Maps subscriber ID to set of subscriptions
            _subscriberIdToSubscriptionIds = new Dictionary<Guid, HashSet<Guid>>();
            // Maps channel ID to channel subscriptions
            _channelIdToSubscriptionIds = new Dictionary<uint, ChannelSubscriptions>();
            // Maps subscription handle to channel subscriptions
            _subscriptionIdToChannel = new Dictionary<Guid, ChannelSubscriptions>();
            // Maps from subscription name to all of the tags in that subscription
            _subscriptionIdToTagIds = new Dictionary<Guid, List<SubscriptionTag>>();
            // Maps a tag ID to all of the subscriptions that contain that tag
            _tagIdToSubscriptions = new Dictionary<int, TagSubscriptionCache>();
            _pendingInitialDataSubscriptions = new HashSet<Guid>();

            _keepAliveTimer = new System.Timers.Timer(30000);
            _keepAliveTimer.Elapsed += KeepAliveTimer_Elapsed;
            _keepAliveTimer.Start();
        }

        /// <summary>
        /// Return true when the service has sessions (i.e. subscribers) active
        /// </summary>
        /// <returns></returns>
        public bool HasActiveSessions()
        {
            lock (_subscriberLock)
            {
                return _channelIdToSubscriptionIds.Count > 0;
            }
        }

        private void KeepAliveTimer_Elapsed(Object? sender, System.Timers.ElapsedEventArgs e)
        {
            List<Guid>? staleSubscriptions = null;
            HashSet<int>? topicIdsToRemove = null;
            DateTime utcNow = DateTime.UtcNow;

            // Stale IDs are only collected under the lock. Status changes and unsubscribes happen
            // after it is released, since the dictionary can't be changed while it is being
            // enumerated.
            lock (_subscriberLock)
            {
                foreach (var kvp in _subscriptionIdToSubscription)
                {
                    var subscription = kvp.Value;
                    // The 30-second timer gives a warning once after 120 seconds without a
                    // keep-alive and removes the subscription after 1800 seconds. The warning
                    // reports the minutes left; for example, at 150 seconds it logs (1800-150)/60
                    // = 27.
                    var timeElapsedSecs = (utcNow - subscription.LastKeepAliveUtc).TotalSeconds;
                    if (timeElapsedSecs > KeepAliveWarningTimeoutSecs)
                    {
                        if (timeElapsedSecs > KeepAliveExpiredTimeoutSecs)
                        {
                            subscription.IsStale = true;

                            // Remove the subscription
                            if (staleSubscriptions == null)
                            {
                                staleSubscriptions = new List<Guid>();
                                topicIdsToRemove = new HashSet<int>();
                            }
                            staleSubscriptions.Add(kvp.Key);
                            _logger.LogError("Removing stale data subscription {0} (expired after {1} seconds). No further data is sent. Tasks may need to be restarted.", subscription.SubscriptionName, (int)timeElapsedSecs);
                            if (_subscriptionIdToTopics.TryGetValue(subscription.SubscriptionId, out var subscriptionTopics))
                            {
                                foreach (var topicKvp in subscriptionTopics.TopicsById)
                                {
                                    topicIdsToRemove!.Add(topicKvp.Key);
                                }
                            }
                        }
                        else if (!subscription.KeepAliveWarningIssued)
                        {
                            subscription.KeepAliveWarningIssued = true;
                            _logger.LogError("Health check failed for data subscription {0}. Communications between Core and the Connector may be disrupted. Waiting for another {1} minutes before removing the subscription.", subscription.SubscriptionId, (int)((KeepAliveExpiredTimeoutSecs - timeElapsedSecs) / 60));
                        }
                    }
                    else if (subscription.KeepAliveWarningIssued)
                    {
                        subscription.KeepAliveWarningIssued = false;
                        // We previously issued a failure warning -- it can now be cleared
                        _logger.LogInfo("Health check succeeded for data subscription {0}.", subscription.SubscriptionId);
                    }
                }
            }

            if (staleSubscriptions != null)
            {
                foreach (var topicId in topicIdsToRemove!)
                {
                    // Status is set before unsubscribing, because UnsubscribeSubscription removes
                    // the topic maps SetTopicState uses to find the stale subscriptions.
                    SetTopicState(topicId, DataTerminalStatusType.Interrupted, "Removing topic subscriptions because the subscriber has failed to keep the subscription alive.", true);
                }
                foreach (var subscriptionId in staleSubscriptions)
                {
                    UnsubscribeSubscription(subscriptionId);
                }
            }
        }

        /// <summary>
        /// Subscribe to topics
        /// See the data subscription protocol document for details of the sequence 
        /// that results in establishment of the subscription
        /// </summary>
        public Task<DataSubscription> Subscribe(IChannel channel, List<DataTerminalCredentials> credentials, List<SubscriptionTopic> topics, string subscriptionName, Guid subscriberId, Guid subscriptionId)
        {
            DataSubscription response = new DataSubscription();
            response.SubscriptionId = subscriptionId;
            response.ConnectionDescriptor = "";
            response.Status = DataTerminalStatusType.Running;
            response.StatusMessage = "";

            if (topics == null)
            {
                _logger.LogWarning("Subscription request for no topics ignored.");
                return Task.FromResult<DataSubscription>(response);
            }

            uint channelId = channel.ChannelId;

            // Populate these lists with the newly added topics from 
            // all of the topics in the subscription (no duplicates)
            List<SubscriptionTopic> sendTopicStateTopics = new List<SubscriptionTopic>();
            List<SubscriptionTopic> activationCandidateTopics = new List<SubscriptionTopic>();
            bool subscriptionAdded = false;
            try
            {

                lock (_subscriberLock)
                {
                    // Add the subscription to the map of subscription handles
                    var subscription = new Subscription(subscriptionName, subscriptionId, subscriberId);
                    // Dictionary.Add throws on a subscription ID that is already present. The
                    // catch below then leaves the existing subscription with that ID alone.
                    _subscriptionIdToSubscription.Add(subscriptionId, subscription);
                    subscriptionAdded = true;

                    // Add the subscription to the map of channel IDs
                    if (!_channelIdToSubscriptionIds.TryGetValue(channelId, out var channelSubscriptions))
                    {
                        channelSubscriptions = new ChannelSubscriptions(channel);
                        _channelIdToSubscriptionIds.Add(channelId, channelSubscriptions);
                    }
                    channelSubscriptions.SubscriptionIds.Add(subscriptionId);
                    _subscriptionIdToChannel.Add(subscriptionId, channelSubscriptions);

                    // Add the subscription to the map of subscriber IDs
                    if (!_subscriberIdToSubscriptionIds.TryGetValue(subscriberId, out var subscriberSubscriptionIds))
                    {
                        subscriberSubscriptionIds = new HashSet<Guid>();
                        _subscriberIdToSubscriptionIds.Add(subscriberId, subscriberSubscriptionIds);
                    }
                    subscriberSubscriptionIds.Add(subscriptionId);

                    // For all of the topics in the subscription, add to topic ID to subscriptions map
                    foreach (var topic in topics)
                    {
                        int topicId = topic.TopicId;
                        var subscribedTopic = AddTopicSubscription(subscriptionId, topicId);

                        // Only the first reference activates a topic. Later subscribers join a
                        // topic that is already running, so their topic state starts at Running
                        // instead of Starting.
                        if (_topicRefs.AddTopicRef(topicId) == 1)
                        {
                            // We are the first subscriber to this topic, need to activate it

                            // The status message used for this iteration of the event loop is only used
                            // when publishing to subscription state or topic state callbacks.

                            // Add the topic to the list so that they can be activated all at once
                            // after the rest of the subscription creation is complete.
                            // This improves the user experience by preventing a flood of 
                            // initial subscription change updates as the various tasks of
                            // the subscription download are carried out.
                            // The state of the topics remains Starting at this stage since the 
                            // combined states of all topics are still Starting
                            activationCandidateTopics.Add(topic);
                        }
                        else
                        {
                            // Topic already exists and is NOT in the activating state
                            // Don't send activating state details because the connector already started the topic
                            subscribedTopic.TopicState = DataTerminalStatusType.Running;

                            sendTopicStateTopics.Add(topic);
                        }

                        // for all of the tags in all of the topics, 
                        // add them to the tag ID to subscriptions map
                        // and create a subscriptionIdToTag map of the subscription too
                        foreach (var tagId in topic.TagIds)
                        {
                            if (!_tagIdToSubscriptions.TryGetValue(tagId, out var tagSubscriptions))
                            {
                                tagSubscriptions = new TagSubscriptionCache();
                                _tagIdToSubscriptions.Add(tagId, tagSubscriptions);
                            }
                            tagSubscriptions.SubscriptionIds.Add(subscriptionId);

                            if (!_subscriptionIdToTagIds.TryGetValue(subscriptionId, out var tags))
                            {
                                tags = new List<SubscriptionTag>();
                                _subscriptionIdToTagIds.Add(subscriptionId, tags);
                            }
                            tags.Add(new SubscriptionTag(tagId, topicId));
                        }
                    }

                    try
                    {
                        // Validation only applies to topics that are already active. Newly
                        // activated topics are not validated.
                        if (sendTopicStateTopics.Count > 0 && !ValidateTopics(credentials, sendTopicStateTopics))
                        {
                            throw new TalvivexException("Topic validation failed.");
                        }

                        // Topics are not validated, we're just going to assume they're OK and ignore
                        // any exceptions and states sent in later validation callbacks from the Connector
                        if (activationCandidateTopics.Count > 0)
                        {
                            ActivateTopics(credentials, activationCandidateTopics);
                        }

                        // Wait for subscriber to indicate that it is ready to receive data
                        // by sending the ActivateSubscription request.
                        _pendingInitialDataSubscriptions.Add(subscriptionId);
                    }
                    catch
                    {
                        throw;
                    }
                }

            }
            catch (Exception ex)
            {
                _logger.LogDebug(ex.ToString());
                _logger.LogError(ex.Message);
                response.Status = DataTerminalStatusType.Aborted;
                response.StatusMessage = ex.Message;
                // On failure the empty GUID is returned and every partial map entry for the ID is
                // rolled back.
                response.SubscriptionId = Guid.Empty;

                if (subscriptionAdded)
                {
                    UnsubscribeSubscription(subscriptionId);
                }
            }

            return Task.FromResult<DataSubscription>(response);
        }

        public void UnsubscribeSubscription(Guid subscriptionId)
        {
            var topicIdsToDeactivate = new HashSet<int>();

            lock (_subscriberLock)
            {
                // Remove from map from channel ID to subscription
                if (_subscriptionIdToChannel.TryGetValue(subscriptionId, out var channelSubscriptions))
                {
                    channelSubscriptions.SubscriptionIds.Remove(subscriptionId);
                    if (channelSubscriptions.SubscriptionIds.Count == 0)
                    {
                        _channelIdToSubscriptionIds.Remove(channelSubscriptions.Channel.ChannelId);
                    }

                    // Remove the subscription from the subscription to channel map
                    _subscriptionIdToChannel.Remove(subscriptionId);
                }

                // Find the subscription
                if (_subscriptionIdToSubscription.TryGetValue(subscriptionId, out var subscription))
                {
                    // Remove the subscription from the map of subscriber IDs
                    if (_subscriberIdToSubscriptionIds.TryGetValue(subscription.SubscriberId, out var subscriptions))
                    {
                        subscriptions.Remove(subscriptionId);
                        if (subscriptions.Count == 0)
                        {
                            _subscriberIdToSubscriptionIds.Remove(subscription.SubscriberId);
                        }
                    }


                    // Remove the subscription topics one at a time, release them too if not needed anymore
                    // make a note of all of the topics that need to be deactivated
                    topicIdsToDeactivate = RemoveTopicSubscriptions(subscriptionId) ?? new HashSet<int>();

                    // Remove the tags that are subscribed in this subscription
                    if (_subscriptionIdToTagIds.TryGetValue(subscriptionId, out var subscriptionTags))
                    {
                        _subscriptionIdToTagIds.Remove(subscriptionId);
                        foreach (var tag in subscriptionTags)
                        {
                            if (_tagIdToSubscriptions.TryGetValue(tag.TagId, out var tagCache))
                            {
                                tagCache.SubscriptionIds.Remove(subscriptionId);

                                // Cached values for tags on topics that remain active are kept, so
                                // other subscribers and later subscribers still get initial data.
                                if (topicIdsToDeactivate.Contains(tag.TopicId))
                                {
                                    // Remove the tag from the tag to subscription cache
                                    // We don't do this for normal topics because we don't want values to re-appear
                                    // when a subscription is removed but others with the same tag are still active
                                    _tagIdToSubscriptions.Remove(tag.TagId);
                                }
                            }
                        }
                    }

                    // Invalidate the subscription so that data change notifications can't
                    // be sent until subscription is re-activated
                    subscription.IsActive = false;
                    // remove the subscription object
                    _subscriptionIdToSubscription.Remove(subscriptionId);
                }

                if (topicIdsToDeactivate.Count > 0)
                {
                    var topicIds = topicIdsToDeactivate.ToList();
                    // DeactivateTopics is called while the lock is held, so derived classes must
                    // not block on work that needs this lock.
                    DeactivateTopics(topicIds);
                }
            }
        }

        public void KeepAliveSubscriptions(List<Guid> subscriptionIds)
        {
            if (subscriptionIds == null)
            {
                return;
            }

            DateTime utcNow = DateTime.UtcNow;
            lock (_subscriberLock)
            {
                foreach (var subscriptionId in subscriptionIds)
                {
                    if (_subscriptionIdToSubscription.TryGetValue(subscriptionId, out var subscription))
                    {
                        subscription.LastKeepAliveUtc = utcNow;
                    }
                }
            }
        }

        /// <summary>
        /// Unsubscribe all subscriptions for a subscriber
        /// </summary>
        /// <param name="subscriberId"></param>
        public void UnsubscribeSubscriber(Guid subscriberId)
        {
            var subscriptions = new List<Guid>();

            lock (_subscriberLock)
            {
                // Build a list of subscription IDs
                if (_subscriberIdToSubscriptionIds.TryGetValue(subscriberId, out var subscriptionIds) && (subscriptionIds.Count > 0))
                {
                    subscriptions.AddRange(subscriptionIds);
                }
            }

            // Release the subscriptions (finding each one for a second time)
            foreach (var subscriptionId in subscriptions)
            {
                UnsubscribeSubscription(subscriptionId);
            }
        }

        public void UnsubscribeChannel(IChannel channel)
        {
            var subscriptions = new List<Guid>();

            lock (_subscriberLock)
            {
                // Build a list of subscription IDs
                if (_channelIdToSubscriptionIds.TryGetValue(channel.ChannelId, out var channelSubscription) && (channelSubscription.SubscriptionIds.Count > 0))
                {
                    subscriptions.AddRange(channelSubscription.SubscriptionIds);
                }
            }

            // Release the subscriptions (finding each one for a second time)
            foreach (var subscriptionId in subscriptions)
            {
                UnsubscribeSubscription(subscriptionId);
            }
        }

        /// <summary>
        /// Send values (add to buffered output for immediate posting to socket)
        /// </summary>
        /// <param name="values">List of data values</param>
        public bool SendDataToSubscribers(List<DataValue> values)
        {
            if (values.Count == 0)
            {
                return true;
            }

            int publishFailureCount = 0;
            // Prevent propagation of the Core's trace span to the Connector
            var previousActivity = Activity.Current;
            Activity.Current = null;
            using (var activity = _activityFactory?.StartClientActivity("send-data"))
            {
                // Build up a map of values for each subscription
                // according to the requested topics
                var subscriberValues = new Dictionary<Guid, SubscriberValues>();
                List<Guid>? failedSubscriptions = null;
                lock (_subscriberLock)
                {
                    // for each of the values that we just received
                    foreach (var value in values)
                    {
                        // A tag stays in this map until its topic is deactivated, so a value can
                        // arrive for a subscription that has already been removed from the
                        // subscription map; those IDs are collected and unsubscribed after the
                        // lock is released.
                        if (_tagIdToSubscriptions.TryGetValue(value.valueId, out var tagSubscription))
                        {
                            // for each subscription that's subscribing to that tag
                            foreach (var subscriptionId in tagSubscription.SubscriptionIds)
                            {
                                // Find a subscription object for this subscription ID
                                if (!_subscriptionIdToSubscription.TryGetValue(subscriptionId, out var subscription))
                                {
                                    _logger.LogError("Unexpected invalid subscription ID {0}", subscriptionId);
                                    if (failedSubscriptions == null)
                                    {
                                        failedSubscriptions = new List<Guid>();
                                    }
                                    failedSubscriptions.Add(subscriptionId);
                                    continue;
                                }

                                // Only update subscription if it's still valid (i.e. not in invalidated state)
                                if (subscription.IsActive)
                                {
                                    // Find or create a values object for this subscription
                                    if (!subscriberValues.TryGetValue(subscriptionId, out var sValues))
                                    {
                                        sValues = new SubscriberValues(subscription);
                                        subscriberValues.Add(subscriptionId, sValues);
                                    }
                                    // Add the value
                                    sValues.Values.Add(value);
                                }
                            }
                        }
                    }
                }

                // for each subscription that has at least one changed value
                int countNotSent = 0;
                foreach (var subscriptionValue in subscriberValues)
                {
                    // This set is read under the lock. A subscription stays in it from Subscribe
                    // until ActivateSubscription, and values for it are dropped rather than
                    // queued, because SendInitialData sends the cached values when it becomes
                    // active.
                    bool pendingInitialData;
                    lock (_subscriberLock)
                    {
                        pendingInitialData = _pendingInitialDataSubscriptions.Contains(subscriptionValue.Key);
                    }
                    if (pendingInitialData)
                    {
                        // Haven't completed the initial subscription tasks for this subscription
                        countNotSent++;
                    }
                    else
                    {
                        var subscriptionId = subscriptionValue.Key;
                        var sValues = subscriptionValue.Value;
                        // IsActive is checked a second time because the lock was released between
                        // building the batches and publishing them; an unsubscribe in that gap
                        // clears the flag.
                        if (sValues.Subscription.IsActive)
                        {
                            try
                            {
                                Publish(subscriptionId, sValues.Values, activity?.Id, activity?.TraceStateString);
                            }
                            catch (Exception ex)
                            {
                                publishFailureCount++;
                                CollectAndLogFailedSubscription(subscriptionId, ex, ref failedSubscriptions);
                            }
                        }
                    }
                }

                // Remove any failed subscriptions
                if (failedSubscriptions != null)
                {
                    RemoveFailedSubscriptions(failedSubscriptions);
                }
            }
            Activity.Current = previousActivity;

            return publishFailureCount == 0;
        }

        private SubscribedTopic AddTopicSubscription(Guid subscriptionId, int topicId)
        {
            // Update topic ID to subscriber map
            if (!_topicIdToSubscriptionIds.TryGetValue(topicId, out var subscriptions))
            {
                subscriptions = new HashSet<Guid>();
                _topicIdToSubscriptionIds.Add(topicId, subscriptions);
            }
            subscriptions.Add(subscriptionId);

            // Update subscription to topic map
            if (!_subscriptionIdToTopics.TryGetValue(subscriptionId, out var subscribedTopics))
            {
                subscribedTopics = new SubscribedTopics();
                _subscriptionIdToTopics.Add(subscriptionId, subscribedTopics);
            }

            var subscribedTopic = new SubscribedTopic(topicId);
            subscribedTopics.TopicsById.Add(topicId, subscribedTopic);

            return subscribedTopic;
        }

        private HashSet<int>? RemoveTopicSubscriptions(Guid subscriptionId)
        {
            if (_subscriptionIdToTopics.TryGetValue(subscriptionId, out var subscribedTopics))
            {
                // Remove the subscription from the subscription to topics mape
                var topicsReleased = new HashSet<int>();

                // Release all the topics for the subscription
                foreach (var subscribedTopicKVP in subscribedTopics.TopicsById)
                {
                    var subscribedTopic = subscribedTopicKVP.Value;
                    var refCount = _topicRefs.ReleaseTopicRef(subscribedTopic.TopicId);
                    if (refCount == 0)
                    {
                        topicsReleased.Add(subscribedTopic.TopicId);
                    }

                    // Remove the subscription from the topic to subscriptions map
                    if (_topicIdToSubscriptionIds.TryGetValue(subscribedTopic.TopicId, out var subscriptions))
                    {
                        subscriptions.Remove(subscriptionId);
                        if (subscriptions.Count == 0)
                        {
                            _topicIdToSubscriptionIds.Remove(subscribedTopic.TopicId);
                        }
                    }
                }

                _subscriptionIdToTopics.Remove(subscriptionId);

                return topicsReleased;
            }
            return null;
        }

        private List<int> UpdatedTagValues(ValueObject[] values)
        {
            var indicesWithValueChanges = new List<int>();

            int countTagIdNotSubscribed = 0;

            lock (_subscriberLock)
            {
                for (int i = 0; i < values.Length; i++)
                {
                    var value = values[i];
                    if (!_tagIdToSubscriptions.TryGetValue(value.ValueId, out var tagCache))
                    {
                        // tag is not subscribed by any subscriber
                        countTagIdNotSubscribed++;
                    }
                    else if (_compareValues && tagCache.HasValue && object.Equals(value.Value, tagCache.CachedValue.Value) && value.StatusCode == tagCache.CachedValue.StatusCode)
                    {
                        // Value hasn't changed
                        // Just update the timestamp
                        tagCache.CachedValue.Timestamp = value.Timestamp;
                    }
                    else
                    {
                        // value has changed
                        tagCache.CachedValue = value;
                        indicesWithValueChanges.Add(i);
                    }
                }
            }

            if (countTagIdNotSubscribed > 0)
            {
                _logger.LogInfo("{0} tag update(s) ignored because the tags are no longer subscribed to.", countTagIdNotSubscribed);
            }

            return indicesWithValueChanges;
        }

        /// <summary>
        /// Publish all of the specfied values to all of the subscribers
        /// </summary>
        /// <param name="values"></param>
        /// <returns>True when successful</returns>
        public bool SendDataToSubscribers(ValueObject[] values)
        {
            // Only the changed indices are encoded. For example, with five values of which indices
            // 1 and 3 changed, two DataValues are built and the other three are neither sent nor
            // encoded.
            List<int> indicesWithValueChanges = UpdatedTagValues(values);

            if (indicesWithValueChanges.Count > 0)
            {
                var updatedValues = new List<DataValue>();
                using (MemoryStream stream = new MemoryStream())
                {
                    using (var writer = new BinaryWriter(stream))
                    {
                        lock (_subscriberLock)
                        {
                            // Encode the values that have changed
                            foreach (var updateIndex in indicesWithValueChanges)
                            {
                                var value = values[updateIndex];
                                // A null value is written as the single marker byte 0x01 in place
                                // of an encoded value. The stream is truncated after each value,
                                // so every DataValue gets only its own bytes.
                                if (value.Value == null)
                                {
                                    writer.Write((Byte)0x01);
                                }
                                else
                                {
                                    DataValue.EncodeValueObject(writer, value.Value);
                                }
                                var dataValue = new DataValue(value.ValueId, stream.ToArray(), value.Timestamp, value.StatusCode);
                                updatedValues.Add(dataValue);
                                stream.SetLength(0);
                            }
                        }
                    }
                }

                return SendDataToSubscribers(updatedValues);
            }

            return true;
        }

        private void CollectAndLogFailedSubscription(Guid subscriptionId, Exception ex, ref List<Guid>? failedSubscriptions)
        {
            _logger.LogError("Subscription failed: {0}, {1}", subscriptionId, ex.Message);
            _logger.LogDebug(ex.ToString());
            if (failedSubscriptions == null)
            {
                failedSubscriptions = new List<Guid>();
            }
            failedSubscriptions.Add(subscriptionId);
        }

        private void RemoveFailedSubscriptions(List<Guid> failedSubscriptions)
        {
            foreach (var subscriptionId in failedSubscriptions)
            {
                UnsubscribeSubscription(subscriptionId);
            }
        }

        private void SendStatusChange(Guid subscriptionId, DataTerminalStatusType collectiveStatus, List<TopicStatus> topicStatuses, string? statusMessage)
        {
            // Ignore any subscriptions that have already failed
            List<Guid>? failedSubscriptions = null;

            try
            {
                PublishStatusChange(subscriptionId, collectiveStatus, topicStatuses, statusMessage);

            }
            catch (Exception ex)
            {
                CollectAndLogFailedSubscription(subscriptionId, ex, ref failedSubscriptions);
            }

            if (failedSubscriptions != null)
            {
                RemoveFailedSubscriptions(failedSubscriptions);
            }
        }

        public void SetTopicState(int topicId, DataTerminalStatusType status, string? statusMessage)
        {
            SetTopicState(topicId, status, statusMessage, false);
        }

        private void SetTopicState(int topicId, DataTerminalStatusType status, string? statusMessage, bool staleSubscriptionsOnly)
        {
            lock (_subscriberLock)
            {
                // Broadcast the status for each of the subscriptions
                // that include the topic
                if (!_topicIdToSubscriptionIds.TryGetValue(topicId, out var subscriptions))
                {
                    return;
                }
                foreach (var subscriptionId in subscriptions.ToList())
                {
                    bool topicChange = false;
                    DataTerminalStatusType maxTopicState = DataTerminalStatusType.Running;
                    if (_subscriptionIdToTopics.TryGetValue(subscriptionId, out var subscribedTopics))
                    {
                        topicChange = false;
                        foreach (var topicKvp in subscribedTopics.TopicsById)
                        {
                            var topic = topicKvp.Value;
                            if (topic.TopicId == topicId)
                            {
                                topicChange = topic.TopicState != status;
                                topic.TopicState = status;
                            }

                            if (topic.TopicState > maxTopicState)
                            {
                                maxTopicState = topic.TopicState;
                            }
                        }
                    }
                    else
                    {
                        _logger.LogError("Unexpected missing list for subscription: {0}", subscriptionId);
                        throw new TalvivexException("Unexpected missing list for subscription");
                    }

                    // Only send status if the collective state has changed
                    if (!(subscribedTopics.CollectiveState == maxTopicState) || topicChange || staleSubscriptionsOnly)
                    {
                        subscribedTopics.CollectiveState = maxTopicState;

                        // When the subscription is active send the state change
                        // otherwise save it until the subscription is activated
                        if (_subscriptionIdToSubscription.TryGetValue(subscriptionId, out var subscription))
                        {
                            // On the stale path only subscriptions already marked IsStale are
                            // notified, so other live subscriptions sharing the topic don't get
                            // the disconnect status.
                            if (!staleSubscriptionsOnly || (staleSubscriptionsOnly && subscription.IsStale))
                            {
                                var topicStatus = new TopicStatus();
                                topicStatus.TopicId = topicId;
                                topicStatus.Status = status;

                                if (subscription.IsActive)
                                {
                                    // When a topic newly goes Interrupted, its tags' cached
                                    // values are cleared. With compareValues on, the next value
                                    // after reconnection then always counts as changed and is
                                    // published, even if it equals the last value seen.
                                    if (topicChange && (status == DataTerminalStatusType.Interrupted) && _compareValues)
                                    {
                                        if (_subscriptionIdToTagIds.TryGetValue(subscription.SubscriptionId, out var subscriptionTags))
                                        {
                                            foreach (var tag in subscriptionTags)
                                            {
                                                if ((tag.TopicId == topicId) && _tagIdToSubscriptions.TryGetValue(tag.TagId, out var tagCache))
                                                {
                                                    tagCache.ClearValue();
                                                }
                                            }
                                        }
                                    }
                                    SendStatusChange(subscriptionId, maxTopicState, new List<TopicStatus> { topicStatus }, statusMessage);
                                }
                                else
                                {
                                    // Before activation only the latest collective state and
                                    // message are kept, with one entry per topic. SendInitialData
                                    // sends all of them in a single status change.
                                    subscription.PendingState = maxTopicState;
                                    subscription.PendingStatusMessage = statusMessage;
                                    subscription.PendingTopicStates[topicId] = topicStatus;
                                }
                            }
                        }
                    }
                }
            }
        }

        private void SendInitialData(Guid subscriptionId)
        {
            // Prevent Core trace spans from being propagated to the subscriber
            var previousActivity = Activity.Current;
            Activity.Current = null;
            using (var activity = _activityFactory?.StartClientActivity("send-initial-data"))
            {
                List<SubscriptionTag>? subscriptionTags;
                var outgoingValues = new List<DataValue>();
                lock (_subscriberLock)
                {
                    // Remove from pending initial subscription map
                    _pendingInitialDataSubscriptions.Remove(subscriptionId);

                    // Find all of the tags that subscription is interested in
                    if (_subscriptionIdToTagIds.TryGetValue(subscriptionId, out subscriptionTags))
                    {
                        // Build a list of the values we have that are subscribed to
                        using (MemoryStream memStream = new MemoryStream())
                        {
                            using (var writer = new BinaryWriter(memStream))
                            {
                                foreach (var tag in subscriptionTags)
                                {
                                    if (!_tagIdToSubscriptions.TryGetValue(tag.TagId, out var tagCache))
                                    {
                                        _logger.LogWarning("Unexpected: cached value not found for tag id {0}", tag.TagId);
                                    }
                                    else if (tagCache.HasValue)
                                    {
                                        var value = tagCache.CachedValue;
                                        if (value.Value == null)
                                        {
                                            writer.Write((Byte)0x01);
                                        }
                                        else
                                        {
                                            DataValue.EncodeValueObject(writer, value.Value);
                                        }
                                        var dataValue = new DataValue(tag.TagId, memStream.ToArray(), value.Timestamp, value.StatusCode);
                                        outgoingValues.Add(dataValue);
                                        memStream.SetLength(0);
                                    }
                                }
                            }
                        }
                    }

                    // Mark the subscription as active
                    if (_subscriptionIdToSubscription.TryGetValue(subscriptionId, out var subscription))
                    {
                        subscription.IsActive = true;

                        // Send any status updates that are pending
                        if (subscription.PendingState.HasValue)
                        {
                            // Held-back status updates are sent under the lock, before the initial
                            // values are published.
                            SendStatusChange(subscriptionId, subscription.PendingState.Value, subscription.PendingTopicStates.Values.ToList(), subscription.PendingStatusMessage);
                            subscription.PendingState = null;
                            subscription.PendingStatusMessage = null;
                            subscription.PendingTopicStates.Clear();
                        }
                    }
                }

                if (outgoingValues.Count > 0)
                {
                    List<Guid>? failedSubscriptions = null;

                    try
                    {
                        Publish(subscriptionId, outgoingValues, activity?.Id, activity?.TraceStateString);
                    }
                    catch (Exception ex)
                    {
                        CollectAndLogFailedSubscription(subscriptionId, ex, ref failedSubscriptions);
                    }

                    if (failedSubscriptions != null)
                    {
                        RemoveFailedSubscriptions(failedSubscriptions);
                    }
                }
            }
            Activity.Current = previousActivity;
        }

        public void ActivateSubscription(Guid subscriptionId)
        {
            SendInitialData(subscriptionId);
        }

        public void Publish(Guid subscriptionId, List<DataValue> values, string? traceParentId, string? traceState)
        {
            IChannel? channel = null;
            lock (_subscriberLock)
            {
                // The channel is looked up under the lock but sent to outside it, so a slow send
                // doesn't block subscription changes.
                if (_subscriptionIdToChannel.TryGetValue(subscriptionId, out var channelSubscriptions))
                {
                    channel = channelSubscriptions.Channel;
                }
            }

            if (channel != null)
            {
                try
                {
                    // Post the data straight to the client's outgoing queue
                    var routeToClient = Contracts.DataSubscriberRequests.OnDataChangeRequest.CreateRoute();
                    var message = new Contracts.DataSubscriberRequests.OnDataChangeRequest
                    {
                        SubscriptionId = subscriptionId,
                        Values = values,
                        TraceParentId = traceParentId,   // WebGateway-style trace span properties
                        TraceState = traceState,          // WebGateway-style trace span properties
                    };
                    var messageBytes = Serializer.Serialize(message);
                    channel.Send(routeToClient, messageBytes);
                }
                catch
                {
                    // Stop the client called that missed its data
                    channel.Stop();
                    throw;
                }
            }
            else
            {
                _logger.LogWarning("Subscription no longer valid, publish ignored for: {0}", subscriptionId);
            }
        }

        public void PublishStatusChange(Guid subscriptionId, DataTerminalStatusType collectiveStatus, List<TopicStatus> topicStatuses, string? statusMessage)
        {
            // Prevent Core trace spans from being propagated to the subscriber
            var previousActivity = Activity.Current;
            Activity.Current = null;
            using (var activity = _activityFactory?.StartClientActivity("send-status-change"))
            {
                IChannel? channel = null;
                lock (_subscriberLock)
                {
                    if (_subscriptionIdToChannel.TryGetValue(subscriptionId, out var channelSubscriptions))
                    {
                        channel = channelSubscriptions.Channel;
                    }
                }

                if (channel != null)
                {
                    try
                    {
                        // Post the data straight to the client's outgoing queue
                        var routeToClient = Contracts.DataSubscriberRequests.OnStatusChangeRequestEx.CreateRoute();
                        var message = new Contracts.DataSubscriberRequests.OnStatusChangeRequestEx
                        {
                            SubscriptionId = subscriptionId,
                            CollectiveStatus = collectiveStatus,
                            TopicStatuses = topicStatuses,
                            StatusMessage = statusMessage,
                            TraceParentId = activity?.Id,               // WebGateway-style trace span properties
                            TraceState = activity?.TraceStateString,    // WebGateway-style trace span properties
                        };
                        var messageBytes = Serializer.Serialize(message);
                        channel.Send(routeToClient, messageBytes);
                    }
                    catch
                    {
                        // Stop the client called that missed its data
                        channel.Stop();
                        throw;
                    }
                }
                else
                {
                    _logger.LogWarning("Subscription no longer valid, publish status ignored for: {0}", subscriptionId);
                }
            }
            Activity.Current = previousActivity;
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    // The timer is detached before disposal so no further keep-alive checks run.
                    _keepAliveTimer.Stop();
                    _keepAliveTimer.Elapsed -= KeepAliveTimer_Elapsed;
                    _keepAliveTimer.Dispose();
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        private bool disposedValue;
    }
}
