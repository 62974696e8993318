/*
 * An exception that keeps a separate Reason string beside its message; the second constructor also
 * keeps an inner exception.
 */
using System;

namespace Dratavo.Radium.Utilities
{
    public class ReasonException : Exception
    {
        public ReasonException(string reason, string message)
            : base(message)
        {
            Reason = reason;
        }

        public ReasonException(Exception innerException, string reason, string message)
            : base(message, innerException)
        {
            Reason = reason;
        }

        /// <summary>
        /// Set only by the constructors.
        /// </summary>
        public string Reason { get; private set; }
    }
}
