/*
 * Signals an import failure blamed on the import file. The two-argument constructor sets
 * ModpackImportCode.InvalidImportFile, and the three-argument constructor takes the code from the
 * caller.
 */
using System;
using Dratavo.Radium.Minecraft.Events;

namespace Dratavo.Radium.Minecraft.Exceptions
{
    public class InvalidImportFileException : InstanceImportException
    {
        public InvalidImportFileException(Exception innerException, string message) : base(innerException, ModpackImportCode.InvalidImportFile, message)
        {
        }

        public InvalidImportFileException(Exception innerException, ModpackImportCode code, string message) : base(innerException, code, message)
        {
        }
    }
}
