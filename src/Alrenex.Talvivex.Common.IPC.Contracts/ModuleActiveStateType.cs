/*
 * Module activity states; only None is numbered, so Pending, Active and Inactive take 1, 2 and 3
 * in declaration order.
 */
namespace Alrenex.Talvivex.Common.IPC.Contracts
{
    public enum ModuleActiveStateType
    {
        None = 0,
        Pending,
        Active,
        Inactive
    }
}
