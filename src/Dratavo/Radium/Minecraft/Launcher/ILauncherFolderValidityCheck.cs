using System.IO;
using Dratavo.Domain.Minecraft.Launcher;

namespace Dratavo.Radium.Minecraft.Launcher
{
    /// <summary>
    /// Detects whether a folder contains the Minecraft launcher application.
    /// </summary>
    public interface ILauncherFolderValidityCheck
    {
        /// <summary>
        /// Check if the supplied folder is a valid Minecraft launcher installation.
        /// </summary>
        /// <param name="directory">The folder to check.</param>
        /// <returns></returns>
        bool IsValid (DirectoryInfo directory);

        /// <summary>
        /// Like IsValid, but gives a detailed result and not just true or false.
        /// </summary>
        MinecraftLauncherFolderValidityResult Check (DirectoryInfo directory);
    }
}
