/*
 * Hands out IUnitOfWork instances through the IUnitOfWorkFactory interface.
 */
using Alrenex.Talvivex.Connector.CSV.Persistence.EF.Sqlite.DAL;
using Alrenex.Talvivex.Connector.CSV.Persistence.EF.Sqlite.DAL.DbContextFactory;
using Alrenex.Talvivex.Connector.CSV.Persistence.Interfaces;

namespace Alrenex.Talvivex.Connector.CSV.Persistence.EF.Sqlite
{
    public class UnitOfWorkFactory : IUnitOfWorkFactory
    {
        /// <summary>
        /// Each call builds a new UnitOfWork; nothing is cached or shared.
        /// </summary>
        public IUnitOfWork Create() => new UnitOfWork();
    }
}
