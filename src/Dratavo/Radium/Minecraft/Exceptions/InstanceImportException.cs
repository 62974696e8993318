/*
 * Carries a ModpackImportCode along with the message and inner exception, so a handler for an
 * import failure can tell which kind of failure it was.
 */
using System;
using Dratavo.Radium.Minecraft.Events;

namespace Dratavo.Radium.Minecraft.Exceptions
{
    public class InstanceImportException : Exception
    {
        public InstanceImportException(Exception innerException, ModpackImportCode modpackImportCode, string message) : base(message, innerException)
        {
            ModpackImportCode = modpackImportCode;
        }

        public ModpackImportCode ModpackImportCode { get; }
    }
}
