/*
 * An async contract for the stored topics. It covers lookup, count, add, update, remove and clone
 * by id, plus a JSON import and export that both take lists of ids.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Alrenex.Talvivex.Connector.CSV.IPC.Contracts;

namespace Alrenex.Talvivex.Connector.CSV.Api.Interfaces
{
    /// <summary>
    /// The stored CSV template topics.
    /// </summary>
    public interface ITopicService
    {
        Task<Topic> GetTopicByIdAsync(int id);
        Task<int> GetTopicCount();
        Task<List<Topic>> GetTopicsAsync();
        Task<Topic> AddTopicAsync(Topic topic);
        Task<Topic> UpdateTopicAsync(Topic topic);
        Task<bool> RemoveTopicAsync(int id);
        Task<Topic> CloneTopicAsync(int topicId);
        Task<List<Topic>> ImportTopicsFromJsonAsync(string json, List<int> itemIdFilter);
        Task<string> ExportTopicsToJsonAsync(int[] topicIds);
    }
}
