/*
 * Project category of a module, with Undefined as the zero default.
 */
namespace Alrenex.Talvivex.Common.IPC.Contracts
{
    public enum ModuleProjectCategory
    {
        Undefined = 0,
        Connector = 1,
        Processor = 2,
    }
}
