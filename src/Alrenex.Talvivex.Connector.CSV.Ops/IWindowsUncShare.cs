/*
 * Declares a single parameterless operation, TryAllocate, that returns nothing.
 */
namespace Alrenex.Talvivex.Connector.CSV.Ops {
    public interface IWindowsUncShare {
        void TryAllocate();
    }
}
