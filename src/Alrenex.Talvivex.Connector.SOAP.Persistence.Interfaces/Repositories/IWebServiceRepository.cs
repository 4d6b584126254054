/*
 * Declares reads and writes for WebService records: listing, counting, lookups by id or name,
 * creation and deletion by id, mostly in sync and async pairs, with no Update member.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Alrenex.Talvivex.Connector.SOAP.Persistence.Interfaces.DTO;

namespace Alrenex.Talvivex.Connector.SOAP.Persistence.Interfaces.Repositories
{
    public interface IWebServiceRepository
    {
        IEnumerable<WebService> GetAll();
        Task<List<WebService>> GetAllAsync();
        int GetCount();
        Task<int> GetCountAsync();
        /// <summary>
        /// Declares a non-null result, while GetByIdAsync allows null.
        /// </summary>
        WebService GetById(int webServiceId);
        Task<WebService?> GetByIdAsync(int webServiceId);
        Task<IEnumerable<WebService>> GetByNameAsync(string name);
        Task<WebService?> GetByIdDetachedAsync(int webServiceId);

        void Create(WebService entity);
        Task CreateAsync(WebService entity);
        void Delete(int id);
        Task DeleteAsync(int id);
    }
}
