/*
 * Declares Create, which returns a disposable IUnitOfWork to callers.
 */
namespace Alrenex.Talvivex.Connector.SOAP.Persistence.Interfaces
{
    public interface IUnitOfWorkFactory
    {
        IUnitOfWork Create();
    }
}
