/*
 * Entity Framework Core context over one SQLite file that holds web services with their WSDL parts
 * and methods, and the methods' parameters. InitStatic sets the static DataPath that every
 * instance's OnConfiguring reads, so it must run before the first context is used; SeedData then
 * creates the schema.
 */
using Alrenex.Talvivex.Connector.SOAP.Persistence.Interfaces.DTO;
using Microsoft.EntityFrameworkCore;

namespace Alrenex.Talvivex.Connector.SOAP.Persistence.EF.Sqlite.DAL.DbContextFactory
{
    public class ApplicationDbContext : DbContext
    {
        public static string DataPath { get; private set; } = null!;

        /// <summary>
        /// Points every context at &lt;dataFolder&gt;/modules/&lt;moduleName&gt;/soap.db and creates that folder.
        /// </summary>
        public static void InitStatic(string dataFolder, string moduleName)
        {
            var folder = Path.Combine(dataFolder, "modules", moduleName);
            // CreateDirectory does nothing when the folder already exists, so repeated
            // initialization is harmless.
            Directory.CreateDirectory(folder);
            DataPath = Path.Combine(folder, "soap.db");
        }

        public DbSet<WebService> WebServices { get; set; } = null!;
        public DbSet<WsdlPart> WsdlParts { get; set; } = null!;
        public DbSet<Method> Methods { get; set; } = null!;
        public DbSet<MethodParam> MethodParams { get; set; } = null!;

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            optionsBuilder.UseSqlite($"Data Source={DataPath}");
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // Cascade delete: removing a WebService removes its WsdlParts and Methods, and each
            // removed Method takes its Params with it.
            modelBuilder.Entity<WebService>().HasMany(x => x.WsdlParts).WithOne(x => x.WebService).OnDelete(DeleteBehavior.Cascade);
            modelBuilder.Entity<WebService>().HasMany(x => x.Methods).WithOne(x => x.WebService).OnDelete(DeleteBehavior.Cascade);
            modelBuilder.Entity<Method>().HasMany(x => x.Params).WithOne(x => x.Method).OnDelete(DeleteBehavior.Cascade);
        }

        /// <summary>
        /// Creates the schema when the database does not exist yet; no default rows are needed.
        /// </summary>
        public void SeedData()
        {
            // EnsureCreated leaves an existing database as it is, so a changed model does not
            // alter tables that are already there.
            Database.EnsureCreated();
        }
    }
}
