/*
 * Task-based contract for reading, counting, adding, updating, removing and cloning the stored
 * methods that serve as topics. Entities travel as the Method contract type; removal and cloning
 * take only an id.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Alrenex.Talvivex.Connector.SOAP.IPC.Contracts;

namespace Alrenex.Talvivex.Connector.SOAP.Api.Interfaces
{
    /// <summary>
    /// The stored methods, which are the connector's topics.
    /// </summary>
    public interface ITopicService
    {
        Task<Method> GetTopicByIdAsync(int id);
        Task<int> GetTopicCount();
        Task<List<Method>> GetTopicsAsync();
        Task<Method> AddTopicAsync(Method topic);
        Task<Method> UpdateTopicAsync(Method topic);
        Task<bool> RemoveTopicAsync(int id);
        Task<Method> CloneTopicAsync(int topicId);
    }
}
