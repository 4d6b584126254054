using System.Collections.Generic;
using System.Threading.Tasks;
using Alrenex.Talvivex.Common.UserStore.Interfaces.DTO;

namespace Alrenex.Talvivex.Common.UserStore.Interfaces.Repositories
{
    /// <summary>
    /// The purpose of the SQL repository pattern is to reduce code duplication and
    /// to centralize data access logic and error handling. 
    /// Repository pattern is a code to pattern, which fascilitates code maintenance and database context.
    /// Abstraction location, sorta like a manager representing an organisation. 
    /// Why abstraction is relevant for us: In the current (SQLite) database, it's a single file - as the user wishes to change to another database scenario (or location), it will take more and more mixed drives creation (intermened data-, context, layers, where providers are connected to other types). 
    /// As tight a bit loose up we might need to change a lot of lines.
    /// Therefor I would need a class in between.
    /// Where most functions might go away or tight up later. Having this bridge is wise.
    /// This way we will be able to change a database scenario to another using one extra step in managing the repositories.
    /// </summary>
    public interface IUserRepository
    {
        IEnumerable<User> GetAll();
        Task<List<User>> GetAllAsync();
        int GetCount();
        Task<int> GetCountAsync();

        /// <summary>
        /// The only synchronous lookup by key, which the setting repository lacks; returns null
        /// when not found.
        /// </summary>
        User? GetById(int userId);
        Task<User?> GetByIdAsync(int userId);
        /// <summary>
        /// Nullable result; callers must check for null when no user has that name.
        /// </summary>
        Task<User?> GetByNameAsync(string name);
        Task<User?> GetByIdDetachedAsync(int userId);

        /// <summary>
        /// Only queues the new user; it is stored when the unit of work saves.
        /// </summary>
        void Create(User entity);
        Task CreateAsync(User entity);

        /// <summary>
        /// Deletes by key alone; the contract does not say what happens for an unknown id.
        /// </summary>
        void Delete(int id);
        Task DeleteAsync(int id);
    }
}
