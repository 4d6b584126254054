/*
 * Queries and updates WebService rows through the EF Core context passed to the generic base
 * repository. Most lookups return services alone; only GetByIdWithMethodsAsync loads the graph of
 * methods and their params. Results are change-tracked except for the detached lookup.
 */
#nullable disable
using Microsoft.EntityFrameworkCore;
using Alrenex.Talvivex.Connector.SOAP.Persistence.EF.Sqlite.DAL;
using Alrenex.Talvivex.Connector.SOAP.Persistence.EF.Sqlite.DAL.DbContextFactory;
using Alrenex.Talvivex.Connector.SOAP.Persistence.Interfaces.DTO;
using Alrenex.Talvivex.Connector.SOAP.Persistence.Interfaces.Repositories;

namespace Alrenex.Talvivex.Connector.SOAP.Persistence.EF.Sqlite
{
    public class WebServiceRepository(ApplicationDbContext dbContext) : GenericRepository<WebService>(dbContext),
        IWebServiceRepository
    {
        private static bool TaskIsCompletedSuccessfully(Task task)
        {
            return task.IsCompleted && task.Status == TaskStatus.RanToCompletion;
        }

        public Task<List<WebService>> GetAllAsync()
        {
            return _dbContext.Set<WebService>().ToListAsync();
        }

      

        /// <summary>
        /// Methods are not loaded by this query; null when no id matches.
        /// </summary>
        public Task<WebService> GetByIdAsync(int id)
        {
            return _dbContext.Set<WebService>()
                .FirstOrDefaultAsync(e => e.Id == id);
        }

        public Task<int> GetCountAsync()
        {
            return _dbContext.WebServices.CountAsync();
        }

        /// <summary>
        /// Loads the service's Methods and, through ThenInclude, each method's Params, so callers
        /// can walk the whole tree; null when no id matches.
        /// </summary>
        public Task<WebService> GetByIdWithMethodsAsync(int id)
        {
            return _dbContext.Set<WebService>()
                .Include(x => x.Methods).ThenInclude(x=>x.Params)
                .FirstOrDefaultAsync(e => e.Id == id);
        }

        /// <summary>
        /// Marks the service and any reachable loaded methods or params for update; nothing is
        /// saved until the context is.
        /// </summary>
        public void Update(WebService entity)
        {
            _dbContext.Set<WebService>().Update(entity);
        }

        public async Task<IEnumerable<WebService>> GetByNameAsync(string name)
        {
            return await _dbContext.WebServices.Where(x => x.Name == name).ToListAsync()
                .ConfigureAwait(false);
        }


        /// <summary>
        /// Returns an untracked service without Methods loaded, or null when no id matches.
        /// </summary>
        public async Task<WebService> GetByIdDetachedAsync(int webServiceId)
        {
            var allQuery = _dbContext.WebServices
                .AsNoTracking().Where(x => x.Id == webServiceId);
            return await allQuery.FirstOrDefaultAsync().ConfigureAwait(false);
        }
    }
}
