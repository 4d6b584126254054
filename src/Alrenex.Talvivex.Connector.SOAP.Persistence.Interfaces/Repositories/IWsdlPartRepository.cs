/*
 * Declares access to WsdlPart records, listed per web service id, plus id lookups, creation and
 * deletion; the id lookups come only in async form.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Alrenex.Talvivex.Connector.SOAP.Persistence.Interfaces.DTO;

namespace Alrenex.Talvivex.Connector.SOAP.Persistence.Interfaces.Repositories
{
    public interface IWsdlPartRepository
    {
        IEnumerable<WsdlPart> GetAll(int webServiceId);

        Task<List<WsdlPart>> GetAllAsync(int webServiceId);

        Task<WsdlPart?> GetByIdAsync(int id);

        Task<WsdlPart?> GetByIdDetachedAsync(int id);

        void Create(WsdlPart entity);

        Task CreateAsync(WsdlPart entity);

        void Delete(int id);

        Task DeleteAsync(int id);
    }
}
