/*
 * Reads and stages User rows on a caller-supplied ApplicationDbContext. It mirrors
 * SettingRepository and adds a synchronous GetById. Adds and removals only change the tracker, and
 * nothing here saves them.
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
    public class UserRepository : IUserRepository
    {
        private readonly ApplicationDbContext _dbContext;

        public UserRepository(ApplicationDbContext dbContext)
        {
            _dbContext = dbContext;
        }

        public IEnumerable<User> GetAll() => _dbContext.Users.ToList();
        public Task<List<User>> GetAllAsync() => _dbContext.Users.ToListAsync();
        public int GetCount() => _dbContext.Users.Count();
        public Task<int> GetCountAsync() => _dbContext.Users.CountAsync();
        /// <summary>
        /// Find looks in the tracked entities first and queries only when the id is not loaded yet.
        /// It returns null when the row is missing.
        /// </summary>
        public User? GetById(int userId) => _dbContext.Users.Find(userId);
        public Task<User?> GetByIdAsync(int userId) => _dbContext.Users.FindAsync(userId).AsTask();
        /// <summary>
        /// With duplicate names, one matching user is returned, with no order imposed.
        /// </summary>
        public Task<User?> GetByNameAsync(string name) => _dbContext.Users.FirstOrDefaultAsync(u => u.Name == name);
        /// <summary>
        /// The result is not tracked, so changes made to it are not written when the context saves.
        /// </summary>
        public Task<User?> GetByIdDetachedAsync(int userId) => _dbContext.Users.AsNoTracking().FirstOrDefaultAsync(u => u.Id == userId);
        public void Create(User entity) => _dbContext.Users.Add(entity);
        public Task CreateAsync(User entity) => _dbContext.Users.AddAsync(entity).AsTask();
        /// <summary>
        /// An unknown id makes Find return null, and Remove then throws.
        /// </summary>
        public void Delete(int id) => _dbContext.Users.Remove(_dbContext.Users.Find(id));
        public async Task DeleteAsync(int id) => _dbContext.Users.Remove(await _dbContext.Users.FindAsync(id));
    }
}
