/*
 * Import exception subtype whose two-argument constructor records InvalidImportFile as the code.
 */
using System;
using Dratavo.Games.Minecraft.Events;

namespace Dratavo.Games.Minecraft.Exceptions
{
    /// <summary>
    /// Exception representing an invalid import being attempted
    /// </summary>
    public class InvalidImportFileException : InstanceImportException
    {
        /// <inheritdoc />
        public InvalidImportFileException(Exception innerException, string message)
            : base(innerException, ModpackImportCode.InvalidImportFile, message)
        {
        }

        /// <summary>
        /// This overload lets a caller raise this type with any other import code, which the base
        /// exception keeps unchanged.
        /// </summary>
        public InvalidImportFileException(Exception innerException, ModpackImportCode code, string message)
            : base(innerException, code, message)
        {
        }
    }
}
