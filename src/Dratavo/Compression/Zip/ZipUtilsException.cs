/*
 * Exception for zip utility failures, carrying a message and optionally the underlying exception
 * that caused it.
 */
using System;

namespace Dratavo.Compression.Zip
{
    public class ZipUtilsException : Exception
    {
        public ZipUtilsException(string message)
            : base(message)
        {
        }

        public ZipUtilsException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
