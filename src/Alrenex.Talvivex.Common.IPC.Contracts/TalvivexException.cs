/*
 * Declares an exception type with no state of its own beyond Exception's, so callers can catch it
 * separately.
 */
using System;

namespace Alrenex.Talvivex.Common.IPC.Contracts
{
    public class TalvivexException : Exception
    {
        public TalvivexException() { }
        public TalvivexException(string message) : base(message) { }
        /// <summary>
        /// Keeps the causing exception as InnerException when wrapping another error.
        /// </summary>
        public TalvivexException(string message, Exception inner) : base(message, inner) { }
    }
}
