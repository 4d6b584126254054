/*
 * Queries and updates Method rows through the EF Core context passed to the generic base
 * repository. The queries differ in whether each method's Params are eager-loaded and whether
 * results are change-tracked. Update only marks entities, so writing depends on the context being
 * saved.
 */
#nullable disable
using Microsoft.EntityFrameworkCore;
using Alrenex.Talvivex.Connector.SOAP.Persistence.EF.Sqlite.DAL;
using Alrenex.Talvivex.Connector.SOAP.Persistence.EF.Sqlite.DAL.DbContextFactory;
using Alrenex.Talvivex.Connector.SOAP.Persistence.Interfaces.DTO;
using Alrenex.Talvivex.Connector.SOAP.Persistence.Interfaces.Repositories;

namespace Alrenex.Talvivex.Connector.SOAP.Persistence.EF.Sqlite
{
    public class MethodRepository(ApplicationDbContext dbContext) : GenericRepository<Method>(dbContext), IMethodRepository
    {
        private static bool TaskIsCompletedSuccessfully(Task task)
        {
            return task.IsCompleted && task.Status == TaskStatus.RanToCompletion;
        }

        public Task<List<Method>> GetAllAsync()
        {
            return _dbContext.Set<Method>().ToListAsync();
        }

        public Task<List<Method>> GetAllAsyncWithParams()
        {
            return _dbContext.Set<Method>()
                .Include(x => x.Params)
                .ToListAsync();
        }

        public Task<List<Method>> GetAllAsync(int webServiceId)
        {
            return _dbContext.Set<Method>().Where(x=>x.WebServiceId==webServiceId).ToListAsync();
        }

        /// <summary>
        /// Returns the method with its Params, or null when no id matches.
        /// </summary>
        public Task<Method> GetByIdAsync(int id)
        {
            return _dbContext.Set<Method>()
                .Include(x => x.Params)
                .FirstOrDefaultAsync(e => e.Id == id);
        }

        public Task<int> GetCountAsync()
        {
            return _dbContext.Methods.CountAsync();
        }

        /// <summary>
        /// Marks the entity and any reachable related entities as modified in the change tracker;
        /// nothing is written to the database here.
        /// </summary>
        public void Update(Method entity)
        {
            _dbContext.Set<Method>().Update(entity);
        }

        /// <summary>
        /// Matches the name exactly; every method sharing that name is returned, each with Params,
        /// and the list is empty when none match.
        /// </summary>
        public async Task<IEnumerable<Method>> GetByNameAsync(string name)
        {
            return await _dbContext.Methods
                .Include(x => x.Params)
                .Where(x => x.Name == name).ToListAsync()
                .ConfigureAwait(false);
        }


        /// <summary>
        /// Neither the method nor its Params are tracked, so edits reach the database only if the
        /// entity is attached again, for example via Update; null when no id matches.
        /// </summary>
        public async Task<Method> GetByIdDetachedAsync(int methodId)
        {
            var allQuery = _dbContext.Methods
                .AsNoTracking()
                .Include(x => x.Params)
                .Where(x => x.Id == methodId);
            return await allQuery.FirstOrDefaultAsync().ConfigureAwait(false);
        }


    }
}
