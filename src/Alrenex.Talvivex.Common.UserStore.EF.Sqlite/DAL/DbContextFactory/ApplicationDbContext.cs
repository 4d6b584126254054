/*
 * An Entity Framework Core context over a SQLite file named uac.db, with Users and Settings sets.
 * The file lives in the folder held by the static UacDataFolder. Each instance opens the file
 * read-only or read-write-create, as chosen at construction.
 */
using System.IO;
using Alrenex.Talvivex.Common.UserStore.Interfaces.DTO;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;

namespace Alrenex.Talvivex.Common.UserStore.EF.Sqlite.DAL.DbContextFactory
{
    public class ApplicationDbContext : DbContext
    {
        private readonly bool _asReadOnly;

        public ApplicationDbContext(bool asReadOnly)
        {
            _asReadOnly = asReadOnly;
        }

        public static string UacDataFolder { get; set; }

        /// <summary>
        /// UacDataFolder must be set before any context is configured, because Path.Combine throws
        /// on a null folder.
        /// </summary>
        public static string DataPath => Path.Combine(UacDataFolder, "uac.db");

        public DbSet<User> Users { get; set; }
        public DbSet<Setting> Settings { get; set; }

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            // ReadWriteCreate creates the file when it is missing. ReadOnly cannot open a file
            // that does not exist yet.
            var mode = _asReadOnly ? SqliteOpenMode.ReadOnly : SqliteOpenMode.ReadWriteCreate;
            optionsBuilder.UseSqlite(new SqliteConnectionStringBuilder { DataSource = DataPath, Mode = mode }.ToString());
        }

        /// <summary>
        /// Creates the schema when the database does not exist yet; no default rows are needed.
        /// </summary>
        public void SeedData()
        {
            // EnsureCreated leaves an existing database as it is, so later schema changes are not
            // applied to it.
            Database.EnsureCreated();
        }
    }
}
