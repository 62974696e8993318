/*
 * Logging surface with six levels, from Trace to Fatal, and two overloads per level: one takes a
 * message and the other an exception. Both overloads take optional extra data.
 */
using System;

namespace Dratavo.Logging
{
    public interface ILogger
    {
        void Trace(string message, object data = null);
        void Trace(Exception ex, string message = null, object data = null);
        void Debug(string message, object data = null);
        void Debug(Exception ex, string message = null, object data = null);
        void Info(string message, object data = null);
        void Info(Exception ex, string message = null, object data = null);
        void Warn(string message, object data = null);
        void Warn(Exception ex, string message = null, object data = null);
        void Error(string message, object data = null);
        void Error(Exception ex, string message = null, object data = null);
        void Fatal(string message, object data = null);
        /// <summary>
        /// Unlike the other exception overloads, message has no default here, so callers must pass
        /// it, even as null.
        /// </summary>
        void Fatal(Exception ex, string message, object data = null);
    }
}
