/*
 * Wraps an exception, reusing only its message, not the exception itself.
 */
using System;

namespace Dratavo.Radium.InstallManagement
{
    public class WebClientNetworkException : Exception
    {
        public WebClientNetworkException(Exception exception) : base(exception.Message)
        { }
    }
}
