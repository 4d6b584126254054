/*
 * Reads and stages Setting rows on an ApplicationDbContext passed in by the caller. Create and
 * Delete only mark changes in the context's tracker, and nothing in this class calls SaveChanges.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Alrenex.Talvivex.Common.UserStore.EF.Sqlite.DAL.DbContextFactory;
using Alrenex.Talvivex.Common.UserStore.Interfaces.DTO;
using Alrenex.Talvivex.Common.UserStore.Interfaces.Repositories;
using Microsoft.EntityFrameworkCore;

namespace Alrenex.Talvivex.Common.UserStore.EF.Sqlite
{
    public class SettingRepository : ISettingRepository
    {
        private readonly ApplicationDbContext _dbContext;

        public SettingRepository(ApplicationDbContext dbContext)
        {
            _dbContext = dbContext;
        }

        public IEnumerable<Setting> GetAll() => _dbContext.Settings.ToList();
        public Task<List<Setting>> GetAllAsync() => _dbContext.Settings.ToListAsync();
        public int GetCount() => _dbContext.Settings.Count();
        public Task<int> GetCountAsync() => _dbContext.Settings.CountAsync();
        /// <summary>
        /// FindAsync checks entities this context already tracks before it queries, and yields null
        /// when no row has the id.
        /// </summary>
        public Task<Setting?> GetByIdAsync(int settingId) => _dbContext.Settings.FindAsync(settingId).AsTask();
        /// <summary>
        /// If several rows share a name, one of them is returned, with no order imposed.
        /// </summary>
        public Task<Setting?> GetByNameAsync(string name) => _dbContext.Settings.FirstOrDefaultAsync(s => s.Name == name);
        /// <summary>
        /// AsNoTracking returns an entity the context does not track, so edits to it are not saved
        /// with the context.
        /// </summary>
        public Task<Setting?> GetByIdDetachedAsync(int settingId) => _dbContext.Settings.AsNoTracking().FirstOrDefaultAsync(s => s.Id == settingId);
        public void Create(Setting entity) => _dbContext.Settings.Add(entity);
        public Task CreateAsync(Setting entity) => _dbContext.Settings.AddAsync(entity).AsTask();
        /// <summary>
        /// Find yields null for an unknown id, and Remove then throws instead of doing nothing.
        /// </summary>
        public void Delete(int id) => _dbContext.Settings.Remove(_dbContext.Settings.Find(id));
        public async Task DeleteAsync(int id) => _dbContext.Settings.Remove(await _dbContext.Settings.FindAsync(id));
    }
}
