using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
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
    public interface ISettingRepository
    {
        IEnumerable<Setting> GetAll();
        Task<List<Setting>> GetAllAsync();
        int GetCount();
        Task<int> GetCountAsync();

        /// <summary>
        /// Returns null when nothing matches, so callers must check before use.
        /// </summary>
        Task<Setting?> GetByIdAsync(int settingId);
        /// <summary>
        /// The contract does not say whether two settings may share a name or which one is returned
        /// if they do.
        /// </summary>
        Task<Setting?> GetByNameAsync(string name);
        /// <summary>
        /// Next to GetByIdAsync as its own member, meant to hand back an entity apart from the unit
        /// of work's tracking; how far that holds is up to the implementation.
        /// </summary>
        Task<Setting?> GetByIdDetachedAsync(int settingId);

        /// <summary>
        /// Only queues the new setting; the unit of work's SaveChanges or SaveChangesAsync stores
        /// it.
        /// </summary>
        void Create(Setting entity);
        Task CreateAsync(Setting entity);

        /// <summary>
        /// Takes only the key; the contract does not say what happens when no setting has it.
        /// </summary>
        void Delete(int id);
        Task DeleteAsync(int id);
    }
}
