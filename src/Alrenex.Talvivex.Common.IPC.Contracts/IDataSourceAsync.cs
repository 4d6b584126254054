/*
 * Task-returning twin of IDataSource, with the same members and parameters and each name suffixed
 * Async, so every unsubscribe and keep-alive call can be awaited.
 */
using System;
using System.Threading.Tasks;

namespace Alrenex.Talvivex.Common.IPC.Contracts
{
    public interface IDataSourceAsync
    {
        /// <summary>
        /// As in IDataSource.Subscribe, the caller supplies both subscriberId and subscriptionId.
        /// </summary>
        Task<DataSubscription> SubscribeAsync(IChannel channel, System.Collections.Generic.List<DataTerminalCredentials> credentials, System.Collections.Generic.List<SubscriptionTopic> topics, string subscriberName, Guid subscriberId, Guid subscriptionId);
        Task ActivateSubscriptionAsync(Guid subscriptionId);
        Task UnsubscribeSubscriptionAsync(Guid subscriptionId);
        Task UnsubscribeSubscriberAsync(Guid subscriberId);
        Task UnsubscribeChannelAsync(IChannel channel);
        Task KeepAliveSubscriptionsAsync(System.Collections.Generic.List<Guid> activeSubscriptionIds);
    }
}
