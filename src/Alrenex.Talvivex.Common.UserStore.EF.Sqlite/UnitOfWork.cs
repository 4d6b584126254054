/*
 * Groups user and setting repositories over one shared ApplicationDbContext, opened read-only or
 * writable by the constructor flag, so SaveChanges commits changes made through either repository
 * together. It also exports the SQLite file at ApplicationDbContext.DataPath as a byte array and
 * replaces it from one.
 */
using Alrenex.Talvivex.Common.UserStore.EF.Sqlite.DAL.DbContextFactory;
using Alrenex.Talvivex.Common.UserStore.Interfaces;
using Alrenex.Talvivex.Common.UserStore.Interfaces.Repositories;
using System;
using System.IO;
using System.Threading.Tasks;

namespace Alrenex.Talvivex.Common.UserStore.EF.Sqlite
{
    public class UnitOfWork : IUnitOfWork
    {
        private ApplicationDbContext _dbContext;
        private bool _disposed = false;
        private IUserRepository? _userRepository;
        private ISettingRepository? _settingRepository;

        public UnitOfWork(bool asReadOnly)
        {
            _dbContext = new ApplicationDbContext(asReadOnly);
        }

        public ISettingRepository SettingRepository
        {
            get
            {
                // Built on first read, then reused, bound to the same _dbContext.
                _settingRepository ??= new SettingRepository(_dbContext);
                return _settingRepository;
            }
        }

        public IUserRepository UserRepository
        {
            get
            {
                _userRepository ??= new UserRepository(_dbContext);
                return _userRepository;
            }
        }

        public void Dispose()
        {
            this.Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// With disposing false the context is left undisposed, but _disposed is still set, so
        /// later calls skip disposal.
        /// </summary>
        public void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    _dbContext.Dispose();
                }
            }
            _disposed = true;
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
            // GetTempFileName creates an empty file; the finally block deletes it whether or not
            // the copy succeeds.
            var tempFile = Path.GetTempFileName();
            try
            {
                using (var sourceConnection = new Microsoft.Data.Sqlite.SqliteConnection($"Data Source={ApplicationDbContext.DataPath}"))
                using (var destinationConnection = new Microsoft.Data.Sqlite.SqliteConnection($"Data Source={tempFile}"))
                {
                    sourceConnection.Open();
                    destinationConnection.Open();
                    // SQLite's online backup copies the open source database into the temporary
                    // file.
                    sourceConnection.BackupDatabase(destinationConnection);
                }
                return File.ReadAllBytes(tempFile);
            }
            finally
            {
                File.Delete(tempFile);
            }
        }

        public void RestoreBackup(byte[] backup)
        {
            var path = ApplicationDbContext.DataPath;
            var bak = $"{path}.bak";
            // Saves the current file as path.bak, overwriting any earlier copy, before the
            // database is deleted.
            File.Copy(path, bak, overwrite: true);
            _dbContext.Database.EnsureDeleted();
            // With a null backup no file is written, and SeedData runs after the deletion.
            if (backup != null)
                File.WriteAllBytes(path, backup);
            _dbContext.SeedData();
        }
    }
}
