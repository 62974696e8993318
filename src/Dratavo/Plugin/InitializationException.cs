/*
 * An exception type for initialization failures, built either around a cause with a fixed message
 * or from a given message.
 */
using System;

namespace Dratavo.Plugin;

internal class InitializationException : Exception
{
    public InitializationException(Exception innerException)
        : base("Initialization Error", innerException)
    {
    }

    public InitializationException(string message)
        : base(message)
    {
    }
}
