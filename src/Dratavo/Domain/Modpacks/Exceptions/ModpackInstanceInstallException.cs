/*
 * Wraps a modpack install failure with its cause and a ModpackInstallCode, which is set at
 * construction and read-only.
 */
using System;

namespace Dratavo.Domain.Modpacks.Exceptions
{
    public class ModpackInstanceInstallException : Exception
    {
        public ModpackInstanceInstallException(Exception innerException, ModpackInstallCode modpackInstallCode, string message)
                : base(message, innerException)
        {
            ModpackInstallCode = modpackInstallCode;
        }

        public ModpackInstallCode ModpackInstallCode { get; }
    }
}
