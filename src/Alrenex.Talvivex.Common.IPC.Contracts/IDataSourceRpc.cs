/*
 * Client-side RPC to a data source: start and stop it, look up tags by topic id, subscribe,
 * activate, unsubscribe and keep subscriptions alive.
 */
using System;
using System.Threading.Tasks;

namespace Alrenex.Talvivex.Common.IPC.Contracts
{
    public interface IDataSourceRpc
    {
        void Start();
        void Stop();
        Task<DataTopicCollection> GetTags(System.Collections.Generic.List<int> topicIds);
        /// <summary>
        /// Unlike IDataSource.Subscribe, no channel or subscription id is passed in, and
        /// credentials come last.
        /// </summary>
        Task<DataSubscription> Subscribe(System.Collections.Generic.List<SubscriptionTopic> topics, string subscriberName, Guid subscriberId, System.Collections.Generic.List<DataTerminalCredentials> credentials);
        Task ActivateSubscription(Guid subscriptionId);
        /// <summary>
        /// The unsubscribe calls report a bool, while KeepAlive returns void and gives no reply.
        /// </summary>
        Task<bool> UnsubscribeSubscription(Guid subscriptionId);
        Task<bool> UnsubscribeSubscriber(Guid subscriberId);
        void KeepAlive(System.Collections.Generic.List<Guid> subscriptionIds);
    }
}
