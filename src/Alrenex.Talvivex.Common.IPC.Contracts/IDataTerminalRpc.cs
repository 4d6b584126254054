/*
 * Client-side set of IDataTerminal's topic, tag, data-point and validation queries, all returning
 * Tasks.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Alrenex.Talvivex.Common.IPC.Contracts
{
    public interface IDataTerminalRpc
    {
        Task<DataTopicCollection> GetTopicsAsync(DataTopicAccessFilterType accessFilter);
        Task<int> GetTopicCountAsync(DataTopicAccessFilterType accessFilter);
        Task<DataTopicCollection> GetTagsAsync(List<int> topicIds);
        Task<DataPointCollection> GetDataPointsAsync(int topicId);
        /// <summary>
        /// Arguments come in the order credentials, access, topics, the reverse of
        /// IDataTerminal.ValidateTopicsAsync; because the two lists have different types, the
        /// compiler rejects a swap.
        /// </summary>
        Task<DataTerminalValidationResult> ValidateTopicsAsync(List<DataTerminalCredentials> credentials, DataTopic.AccessType requiredAccess, List<SubscriptionTopic> topics);
    }
}
