/*
 * Exception type for startup failures, wrapping an inner exception under "Initialization Error" or
 * carrying a custom message.
 */
using System;

namespace Dratavo.Plugin.App.Services
{
    internal class InitializationException : Exception
    {
        public InitializationException(Exception innerException) : base("Initialization Error", innerException)
        {
        }

        public InitializationException(string message) : base(message)
        {
        }
    }
}
