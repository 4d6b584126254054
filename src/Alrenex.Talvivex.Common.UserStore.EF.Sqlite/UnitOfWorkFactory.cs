/*
 * Hands out units of work built with the factory's IsReadOnly flag. CreateAsReadOnly always passes
 * true, whatever that flag is.
 */
using Alrenex.Talvivex.Common.UserStore.Interfaces;

namespace Alrenex.Talvivex.Common.UserStore.EF.Sqlite
{
    public class UnitOfWorkFactory : IUnitOfWorkFactory
    {
        public UnitOfWorkFactory(bool isReadOnly)
        {
            IsReadOnly = isReadOnly;
        }

        public bool IsReadOnly { get; }

        public IUnitOfWork Create() => new UnitOfWork(IsReadOnly);

        public IUnitOfWork CreateAsReadOnly() => new UnitOfWork(true);
    }
}
