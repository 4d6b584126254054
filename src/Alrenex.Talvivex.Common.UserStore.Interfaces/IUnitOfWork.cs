using System;
using System.Threading.Tasks;
using Alrenex.Talvivex.Common.UserStore.Interfaces.Repositories;

namespace Alrenex.Talvivex.Common.UserStore.Interfaces
{
    /// <summary>
    /// Via UOW kan je ervoor zorgen dat hele datacontext warmee je in een service zit wordt gesaved (verzamelen alle wijzigingen in datacontext en saven).
    /// Transaction slaat een hele serie statements samen op tot 1 statement, dus als de server zerer belast wordt, kan hij niet nog een oboekling doen, maar blijft hij wachten om het gehele transactie af te ronden.
    /// De UOW heeft deze transactie ook bij - dit is handig voor een gedistribueerde server, meerdere backend dbs; vandaar in UOW zitten gewoon een hoop hoop context.
    /// Unit (of Work) is de transactie, tot Commit.
    /// </summary>
    public interface IUnitOfWork : IDisposable
    {
        ISettingRepository SettingRepository { get; }
        IUserRepository UserRepository { get; }
        /// <summary>
        /// Returns an int and nothing else; the contract does not say what the number means.
        /// </summary>
        Task<int> SaveChangesAsync();
        void SaveChanges();
        /// <summary>
        /// The backup is a plain byte array, which RestoreBackup takes back in the same form.
        /// </summary>
        public byte[] CreateBackup();
        public void RestoreBackup(byte[] backup);
    }

    public interface IUnitOfWorkFactory
    {
        IUnitOfWork Create();
        /// <summary>
        /// IsReadOnly is on the factory, not on each unit, so callers check it there before
        /// writing.
        /// </summary>
        IUnitOfWork CreateAsReadOnly();

        bool IsReadOnly { get; }
    }
}
