/*
 * Source side of subscriptions: subscribe a channel with credentials and topics, activate a
 * subscription by id, and unsubscribe by subscription, by subscriber or by whole channel.
 * KeepAliveSubscriptions takes the list of subscription ids that are still in use.
 */
using System;
using System.Threading.Tasks;

namespace Alrenex.Talvivex.Common.IPC.Contracts
{
    public interface IDataSource
    {
        Task<DataSubscription> Subscribe(IChannel channel, System.Collections.Generic.List<DataTerminalCredentials> credentials, System.Collections.Generic.List<SubscriptionTopic> topics, string subscriberName, Guid subscriberId, Guid subscriptionId);
        /// <summary>
        /// Activation is a separate call from Subscribe and uses the subscriptionId the caller
        /// already passed to Subscribe.
        /// </summary>
        void ActivateSubscription(Guid subscriptionId);
        void UnsubscribeSubscription(Guid subscriptionId);
        void UnsubscribeSubscriber(Guid subscriberId);
        void UnsubscribeChannel(IChannel channel);
        void KeepAliveSubscriptions(System.Collections.Generic.List<Guid> activeSubscriptionIds);
    }
}
