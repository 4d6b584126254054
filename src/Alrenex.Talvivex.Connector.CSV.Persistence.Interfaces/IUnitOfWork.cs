/*
 * Defines a disposable unit of work that exposes the topic repository, saves changes synchronously
 * or asynchronously, and creates or restores byte-array backups.
 */
using Alrenex.Talvivex.Connector.CSV.Persistence.Interfaces.Repositories;
using System;
using System.Threading.Tasks;

namespace Alrenex.Talvivex.Connector.CSV.Persistence.Interfaces
{
    public interface IUnitOfWork : IDisposable
    {
        ITopicRepository TopicRepository { get; }
        Task<int> SaveChangesAsync();
        void SaveChanges();
        byte[] CreateBackup();
        void RestoreBackup(byte[] backup);
    }
}
