/*
 * Exception that carries a caller-supplied Reason object of any type alongside its message.
 */
using System;
namespace Dratavo.Radium.InstallManagement
{
    public class PrerequisiteFailedException : Exception
    {
        public object Reason;
        public PrerequisiteFailedException(string msg, object reason) : base(msg)
        {
            Reason = reason;
        }
    }
}
