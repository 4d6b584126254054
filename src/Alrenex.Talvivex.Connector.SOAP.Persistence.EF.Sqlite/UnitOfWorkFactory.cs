/*
 * Hands out units of work; each call to Create builds a new, separate UnitOfWork with no
 * arguments.
 */
#nullable disable
using Alrenex.Talvivex.Connector.SOAP.Persistence.EF.Sqlite.DAL.DbContextFactory;
using Alrenex.Talvivex.Connector.SOAP.Persistence.Interfaces;

namespace Alrenex.Talvivex.Connector.SOAP.Persistence.EF.Sqlite
{
    public class UnitOfWorkFactory : IUnitOfWorkFactory
    {
        public IUnitOfWork Create()
        {
            return new UnitOfWork();
        }
    }
}
