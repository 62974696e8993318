/*
 * Exception that carries a caller-supplied Reason object of any type alongside its message.
 */
using System;
namespace Dratavo.Radium.InstallManagement
{
    public class NotEnoughSpaceOnDiskException : Exception
    {
        public object Reason;
        public NotEnoughSpaceOnDiskException(string msg, object reason) : base(msg)
        {
            Reason = reason;
        }
    }
}
