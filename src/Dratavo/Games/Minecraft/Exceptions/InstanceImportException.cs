/*
 * Import failure exception that keeps a ModpackImportCode beside the message and the inner
 * exception, so a catcher can map the failure to a code.
 */
using System;
using Dratavo.Games.Minecraft.Events;

namespace Dratavo.Games.Minecraft.Exceptions
{
    /// <inheritdoc />
    public class InstanceImportException : Exception
    {
        /// <summary>
        /// Get-only, so the code is fixed by the constructor.
        /// </summary>
        public ModpackImportCode ModpackImportCode { get; }

        public InstanceImportException(Exception innerException, ModpackImportCode modpackImportCode, string message)
            : base(message, innerException)
        {
            ModpackImportCode = modpackImportCode;
        }
    }
}
