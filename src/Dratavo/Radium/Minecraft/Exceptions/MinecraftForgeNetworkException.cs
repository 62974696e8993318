/*
 * Signals an import failure raised for Forge network problems. As with InvalidImportFileException,
 * the two-argument constructor sets ModpackImportCode.InvalidImportFile, and the three-argument
 * one takes an explicit code.
 */
using System;
using Dratavo.Radium.Minecraft.Events;

namespace Dratavo.Radium.Minecraft.Exceptions
{
    public class MinecraftForgeNetworkException : InstanceImportException
    {
        public MinecraftForgeNetworkException(Exception innerException, string message) : base(innerException, ModpackImportCode.InvalidImportFile, message)
        {
        }

        public MinecraftForgeNetworkException(Exception innerException, ModpackImportCode code, string message) : base(innerException, code, message)
        {
        }
    }
}
