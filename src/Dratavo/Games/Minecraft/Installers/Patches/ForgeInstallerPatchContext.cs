/*
 * Bundles the inputs an installer patch needs: the instance, the loader version, the version JSON
 * and the install profile. It also gives patches the configured install root and a helper that
 * creates folders under that root.
 */
using System;
using System.IO;
using Dratavo.Domain.Minecraft.ModLoader;
using Dratavo.Domain.Settings.Minecraft;
using Dratavo.Games.Minecraft.Models;
using Dratavo.Games.Minecraft.Models.ModLoader.Forge;

namespace Dratavo.Games.Minecraft.Installers.Patches
{
    internal sealed class ForgeInstallerPatchContext
    {
        public ForgeInstallerPatchContext(
            MinecraftGameInstance instance,
            MinecraftModLoaderVersion modloader,
            MinecraftVersionJson versionJson,
            ForgeInstallProfile_v2 installProfile)
        {
            Instance = instance;
            Modloader = modloader;
            VersionJson = versionJson;
            InstallProfile = installProfile;
        }

        public MinecraftGameInstance Instance { get; }
        public MinecraftModLoaderVersion Modloader { get; }
        public MinecraftVersionJson VersionJson { get; }
        public ForgeInstallProfile_v2 InstallProfile { get; }
        /// <summary>
        /// Read from settings on every access rather than cached, so a changed setting is seen on
        /// the next read.
        /// </summary>
        public string InstallRoot => ElectronSettingsManager.Instance.GetSetting<MinecraftSettings>(s => s.MinecraftSettings).InstallRoot;

        /// <summary>
        /// Creates the parent folder of a path given relative to InstallRoot. For example,
        /// libraries/x/y.jar creates &lt;InstallRoot&gt;/libraries/x. Forward slashes become the
        /// platform separator first. Blank input, or a path with no parent folder, returns without
        /// doing anything, and an existing folder is left as it is.
        /// </summary>
        public void EnsureParentDirectoryForRelativePath(string relativePath)
        {
            if (string.IsNullOrWhiteSpace(relativePath))
            {
                return;
            }

            var sanitizedPath = relativePath.Replace('/', Path.DirectorySeparatorChar);
            var directoryPath = Path.GetDirectoryName(Path.Combine(InstallRoot, sanitizedPath));
            if (string.IsNullOrWhiteSpace(directoryPath))
            {
                return;
            }

            Directory.CreateDirectory(directoryPath);
        }
    }
}
