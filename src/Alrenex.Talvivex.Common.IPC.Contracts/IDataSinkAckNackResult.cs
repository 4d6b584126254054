/*
 * Result codes in which every name containing Error is negative and every other name is zero or
 * positive, so a sign check separates failures from the rest.
 */
namespace Alrenex.Talvivex.Common.IPC.Contracts
{
    public enum IDataSinkAckNackResult
    {
        /// <summary>
        /// Mirrors ErrorCollatePending: the two CollatePending values are 2 and -2.
        /// </summary>
        OKCollatePending = 2,

        Deferred = 1, 

        // The operation was successful
        OK = 0,

        Error = -1, 

        ErrorCollatePending = -2, 

        ErrorNoRetry = -3 
    }
}
