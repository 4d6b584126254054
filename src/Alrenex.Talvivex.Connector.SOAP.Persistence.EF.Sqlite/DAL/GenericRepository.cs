/*
 * Generic read and stage-write operations for one BaseEntity type over a given
 * ApplicationDbContext. Reads run at once, while Create and Delete only mark entities as added or
 * deleted in that context, so whoever owns the context decides when they are saved.
 */
using Alrenex.Talvivex.Connector.SOAP.Persistence.EF.Sqlite.DAL.DbContextFactory;
using Alrenex.Talvivex.Connector.SOAP.Persistence.Interfaces.DTO;
using Microsoft.EntityFrameworkCore;

namespace Alrenex.Talvivex.Connector.SOAP.Persistence.EF.Sqlite.DAL
{
    /// <summary>
    /// Members shared by the repositories; nothing is written until the unit of work saves.
    /// </summary>
    public class GenericRepository<T>(ApplicationDbContext dbContext) where T : BaseEntity
    {
        protected readonly ApplicationDbContext _dbContext = dbContext;

        public IEnumerable<T> GetAll() => _dbContext.Set<T>().ToList();

        public int GetCount() => _dbContext.Set<T>().Count();

        /// <summary>
        /// Find looks at entities the context already tracks before querying, and yields null for
        /// an unknown id, which the null-forgiving operator passes on typed as T.
        /// </summary>
        public T GetById(int id) => _dbContext.Set<T>().Find(id)!;

        public async Task<T?> GetByIdAsync(int id) => await _dbContext.Set<T>().FindAsync(id).ConfigureAwait(false);

        public void Create(T entity) => _dbContext.Set<T>().Add(entity);

        public async Task CreateAsync(T entity) => await _dbContext.Set<T>().AddAsync(entity).ConfigureAwait(false);

        public void Delete(int id)
        {
            var entity = _dbContext.Set<T>().Find(id);
            // An id that matches no row is skipped without error.
            if (entity != null)
                _dbContext.Set<T>().Remove(entity);
        }

        public async Task DeleteAsync(int id)
        {
            var entity = await _dbContext.Set<T>().FindAsync(id).ConfigureAwait(false);
            if (entity != null)
                _dbContext.Set<T>().Remove(entity);
        }
    }
}
