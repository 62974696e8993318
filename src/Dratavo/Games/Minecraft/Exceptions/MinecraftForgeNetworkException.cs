/*
 * Import exception subtype for network failures. Its two-argument constructor also records
 * InvalidImportFile, so its code alone matches InvalidImportFileException and only the exception
 * type tells the two apart.
 */
using System;
using Dratavo.Games.Minecraft.Events;

namespace Dratavo.Games.Minecraft.Exceptions
{
    /// <summary>
    /// Exception representing an exception during network operation against forge
    /// </summary>
    public class MinecraftForgeNetworkException : InstanceImportException
    {
        /// <inheritdoc />
        public MinecraftForgeNetworkException(Exception innerException, string message)
            : base(innerException, ModpackImportCode.InvalidImportFile, message)
        {
        }

        /// <summary>
        /// Use this overload to attach an import code other than InvalidImportFile.
        /// </summary>
        public MinecraftForgeNetworkException(Exception innerException, ModpackImportCode code, string message)
            : base(innerException, code, message)
        {
        }
    }
}
