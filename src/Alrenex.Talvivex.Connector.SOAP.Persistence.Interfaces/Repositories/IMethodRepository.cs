/*
 * Declares reads and writes for Method records: listing, optionally per web service or with
 * parameters, counting, lookups by id or name, and create, update and delete, mostly in sync and
 * async pairs.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Alrenex.Talvivex.Connector.SOAP.Persistence.Interfaces.DTO;

namespace Alrenex.Talvivex.Connector.SOAP.Persistence.Interfaces.Repositories
{
    public interface IMethodRepository
    {
        IEnumerable<Method> GetAll();
        Task<List<Method>> GetAllAsync(); 
        Task<List<Method>> GetAllAsyncWithParams();
        Task<List<Method>> GetAllAsync(int webServiceId);
        int GetCount();
        Task<int> GetCountAsync();
        /// <summary>
        /// Looks up a method by its id.
        /// </summary>
        Method GetById(int methodId);
        /// <summary>
        /// Unlike GetById, the async form declares a nullable result.
        /// </summary>
        Task<Method?> GetByIdAsync(int methodId);
        Task<IEnumerable<Method>> GetByNameAsync(string name);
        Task<Method?> GetByIdDetachedAsync(int methodId);

        void Create(Method entity);
        Task CreateAsync(Method entity);
        void Update(Method entity);
        void Delete(int id);
        Task DeleteAsync(int id);
    }
}
