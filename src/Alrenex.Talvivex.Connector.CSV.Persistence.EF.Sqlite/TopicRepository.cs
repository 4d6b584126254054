/*
 * Reads and stages changes to Topic rows through the EF Core context passed to the base
 * GenericRepository. Most queries are tracked, but one lookup is not, and no method here saves
 * changes.
 */
using Microsoft.EntityFrameworkCore;
using Alrenex.Talvivex.Connector.CSV.Persistence.EF.Sqlite.DAL;
using Alrenex.Talvivex.Connector.CSV.Persistence.EF.Sqlite.DAL.DbContextFactory;
using Alrenex.Talvivex.Connector.CSV.Persistence.Interfaces.DTO;
using Alrenex.Talvivex.Connector.CSV.Persistence.Interfaces.Repositories;

namespace Alrenex.Talvivex.Connector.CSV.Persistence.EF.Sqlite
{
    public class TopicRepository(ApplicationDbContext dbContext) : GenericRepository<Topic>(dbContext), ITopicRepository
    {
        private static bool TaskIsCompletedSuccessfully(Task task) => task.IsCompleted && task.Status == TaskStatus.RanToCompletion;

        public Task<List<Topic>> GetAllAsync() => _dbContext.Set<Topic>().ToListAsync();

        /// <summary>
        /// Yields null when no topic has the id, despite the non-nullable result type.
        /// </summary>
        public Task<Topic> GetByIdAsync(int id) => _dbContext.Set<Topic>().FirstOrDefaultAsync(e => e.Id == id);

        public Task<int> GetCountAsync() => _dbContext.Topics.CountAsync();

        /// <summary>
        /// Only marks the entity as modified in the change tracker; nothing is written until the
        /// context saves.
        /// </summary>
        public void Update(Topic entity) => _dbContext.Set<Topic>().Update(entity);

        public async Task<IEnumerable<Topic>> GetByNameAsync(string name) => await _dbContext.Topics.Where(x => x.Name == name).ToListAsync();


        /// <summary>
        /// The topic is not tracked, so edits to it persist only if it is passed to Update. Yields
        /// null for an unknown id.
        /// </summary>
        public async Task<Topic> GetByIdDetachedAsync(int topicId) =>
        await _dbContext.Topics.AsNoTracking().Where(x => x.Id == topicId).FirstOrDefaultAsync();

    }
}
