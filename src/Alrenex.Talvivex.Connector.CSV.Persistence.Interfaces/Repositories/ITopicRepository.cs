/*
 * Declares data access for topics: reading all topics, counting them, looking them up by id or
 * name, a detached id lookup, and creating, updating and deleting by id. Most operations come in
 * both synchronous and Task-returning forms.
 */
using Alrenex.Talvivex.Connector.CSV.Persistence.Interfaces.DTO;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Alrenex.Talvivex.Connector.CSV.Persistence.Interfaces.Repositories
{
    public interface ITopicRepository
    {
        IEnumerable<Topic> GetAll();
        Task<List<Topic>> GetAllAsync();
        int GetCount();
        Task<int> GetCountAsync();
        Topic GetById(int topicId);
        Task<Topic> GetByIdAsync(int topicId);
        /// <summary>
        /// Name lookup returns a collection, so several topics may share one name.
        /// </summary>
        Task<IEnumerable<Topic>> GetByNameAsync(string name);
        Task<Topic> GetByIdDetachedAsync(int topicId);
        void Create(Topic entity);
        Task CreateAsync(Topic entity);
        void Update(Topic entity);
        void Delete(int id);
        Task DeleteAsync(int id);
    }
}
