/*
 * Groups the three repositories with save and backup calls into one disposable unit; CreateBackup
 * yields a byte array of the kind RestoreBackup takes.
 */
using System;
using System.Threading.Tasks;
using Alrenex.Talvivex.Connector.SOAP.Persistence.Interfaces.Repositories;

namespace Alrenex.Talvivex.Connector.SOAP.Persistence.Interfaces
{
    public interface IUnitOfWork : IDisposable
    {
        IWebServiceRepository WebServiceRepository { get; }
        IWsdlPartRepository WsdlPartRepository { get; }
        IMethodRepository MethodRepository { get; }

        Task<int> SaveChangesAsync();
        void SaveChanges();
        byte[] CreateBackup();
        void RestoreBackup(byte[] backup);
    }
}
