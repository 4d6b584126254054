/*
 * Wraps one ApplicationDbContext created at construction, lazily hands out a topic repository
 * bound to that same context, and forwards saves to it. It also exports the SQLite database file
 * at ApplicationDbContext.DataPath as bytes through a temporary file. Restoring keeps a .bak copy,
 * deletes the database, writes the given bytes and then calls SeedData.
 */
using System;
using System.Threading.Tasks;
using Alrenex.Talvivex.Connector.CSV.Persistence.EF.Sqlite.DAL.DbContextFactory;
using Alrenex.Talvivex.Connector.CSV.Persistence.Interfaces;
using Alrenex.Talvivex.Connector.CSV.Persistence.Interfaces.Repositories;

namespace Alrenex.Talvivex.Connector.CSV.Persistence.EF.Sqlite
{
    public class UnitOfWork : IUnitOfWork
    {
        private ApplicationDbContext _dbContext;
        private bool _disposed;
        private ITopicRepository _topicRepository;

        public UnitOfWork()
        {
            _dbContext = new ApplicationDbContext();
        }

        public ITopicRepository TopicRepository
        {
            get
            {
                // Created on first access and cached, so every caller shares one repository over
                // this context, and SaveChanges here commits its changes.
                if (_topicRepository == null) _topicRepository = new TopicRepository(_dbContext);
                return _topicRepository;
            }
        }

        public void Dispose(bool disposing)
        {
            if (!_disposed)
                if (disposing)
                    _dbContext.Dispose();
            // Set even when disposing is false, so a later Dispose(true) will not dispose the
            // context.
            _disposed = true;
        }

        public void Dispose()
        {
            Dispose(true);

            GC.SuppressFinalize(this);
        }

        public void SaveChanges()
        {
            _dbContext.SaveChanges();
        }

        public Task<int> SaveChangesAsync()
        {
            return _dbContext.SaveChangesAsync();
        }

        public byte[] CreateBackup()
        {
            var tempPath = System.IO.Path.GetTempFileName();

            try
            {
                using (var source = new Microsoft.Data.Sqlite.SqliteConnection($"Data Source={ApplicationDbContext.DataPath}"))
                using (var destination = new Microsoft.Data.Sqlite.SqliteConnection($"Data Source={tempPath}"))
                {
                    source.Open();
                    destination.Open();

                    // Uses SQLite's online backup to copy the open database into the temporary
                    // file.
                    source.BackupDatabase(destination);
                }

                // Pooled connections can keep the temporary file open, so pools are cleared before
                // it is read and deleted.
                Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();

                return System.IO.File.ReadAllBytes(tempPath);
            }
            finally
            {
                System.IO.File.Delete(tempPath);
            }
        }

        public void RestoreBackup(byte[] backup)
        {
            string path = ApplicationDbContext.DataPath;
            string backupPath = path + ".bak";

            // Overwrites any earlier .bak; File.Copy throws if no database file exists, so nothing
            // is deleted then.
            System.IO.File.Copy(path, backupPath, overwrite: true);

            _dbContext.Database.EnsureDeleted();

            // With a null backup no file is written, and SeedData runs after the database was
            // deleted.
            if (backup != null)
            {
                System.IO.File.WriteAllBytes(path, backup);
            }

            _dbContext.SeedData();
        }
    }
}
