namespace Alrenex.Talvivex.Connector.CSV.Persistence.Interfaces
{
    /// <summary>
    /// Hands out a new unit of work on each call; the caller disposes it.
    /// </summary>
    public interface IUnitOfWorkFactory
    {
        /// <summary>
        /// Creates an IUnitOfWork-instance.
        /// </summary>
        IUnitOfWork Create();
    }
}
