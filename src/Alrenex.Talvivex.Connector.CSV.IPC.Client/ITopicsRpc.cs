/*
 * Asynchronous contract for reading and changing Topic records by id or as whole objects, and for
 * moving a set of topics into and out of a JSON string; TopicsRpc implements every member over a
 * channel.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Alrenex.Talvivex.Connector.CSV.IPC.Contracts;

namespace Alrenex.Talvivex.Connector.CSV.IPC.Client
{
    public interface ITopicsRpc
    {
        Task<List<Topic>> GetTopics();
        Task<Topic> GetTopicById(int id);
        Task<Topic> AddTopic(Topic topic);
        Task<Topic> UpdateTopic(Topic topic);
        Task<Topic> CloneTopic(int topicId);
        Task<string> ExportTopicsToJsonAsync(int[] topicIds);
        Task<List<Topic>> ImportTopicsFromJsonAsync(string json, List<int> topicIdFilter);
        Task<bool> RemoveTopic(int id);
    }
}
