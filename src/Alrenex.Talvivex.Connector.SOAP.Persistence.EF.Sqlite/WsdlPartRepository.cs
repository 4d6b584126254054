/*
 * Reads the WsdlPart rows of one web service, synchronously or asynchronously, and looks up a
 * single part by id through the EF Core context passed to the base repository.
 */
#nullable disable
using Microsoft.EntityFrameworkCore;
using Alrenex.Talvivex.Connector.SOAP.Persistence.EF.Sqlite.DAL;
using Alrenex.Talvivex.Connector.SOAP.Persistence.EF.Sqlite.DAL.DbContextFactory;
using Alrenex.Talvivex.Connector.SOAP.Persistence.Interfaces.DTO;
using Alrenex.Talvivex.Connector.SOAP.Persistence.Interfaces.Repositories;

namespace Alrenex.Talvivex.Connector.SOAP.Persistence.EF.Sqlite
{
    public class WsdlPartRepository(ApplicationDbContext dbContext) : GenericRepository<WsdlPart>(dbContext), IWsdlPartRepository
    {
        /// <summary>
        /// Runs the query at once with ToList, blocking the caller; the result is empty when the
        /// service has no parts.
        /// </summary>
        public IEnumerable<WsdlPart> GetAll(int webServiceId)
        {
            return _dbContext.Set<WsdlPart>().Where(x=>x.WebServiceId==webServiceId).ToList();
        }

        public Task<List<WsdlPart>> GetAllAsync(int webServiceId)
        {
            return _dbContext.Set<WsdlPart>().Where(x=>x.WebServiceId==webServiceId).ToListAsync();
        }

        /// <summary>
        /// Returns the part, or null when no id matches.
        /// </summary>
        public Task<WsdlPart> GetByIdDetachedAsync(int id)
        {
            return _dbContext.Set<WsdlPart>().Where(x => x.Id == id).FirstOrDefaultAsync();
        }
    }
}
