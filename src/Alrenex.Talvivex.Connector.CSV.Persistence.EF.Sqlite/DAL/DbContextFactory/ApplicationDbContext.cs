using Alrenex.Talvivex.Connector.CSV.Persistence.Interfaces.DTO;
using Microsoft.EntityFrameworkCore;

namespace Alrenex.Talvivex.Connector.CSV.Persistence.EF.Sqlite.DAL.DbContextFactory
{
    public class ApplicationDbContext : DbContext
    {
        public static string DataPath { get; private set; }

        /// <summary>
        /// Points every context at &lt;dataFolder&gt;/modules/&lt;moduleName&gt;/dx2.db and creates that folder.
        /// </summary>
        public static void InitStatic(string dataFolder, string moduleName)
        {
            var folder = Path.Combine(dataFolder, "modules", moduleName);
            Directory.CreateDirectory(folder);
            DataPath = Path.Combine(folder, "dx2.db");
        }

        public DbSet<Topic> Topics { get; set; }

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            optionsBuilder.UseSqlite($"Data Source={DataPath}");
        }

        /// <summary>
        /// Creates the schema when the database does not exist yet; no default rows are needed.
        /// </summary>
        public void SeedData()
        {
            Database.EnsureCreated();
        }
    }
}
