/*
 * Logging sink with info, warning and error levels, where warnings and errors can carry an
 * exception.
 */
using System;

namespace Dratavo.ServiceClients
{
    public interface IServicesLogProvider
    {
        void Info(string message);
        void Error(Exception ex, string message = null);
        void Warn(string message = null);
        void Warn(Exception ex, string message = null);
    }
}
