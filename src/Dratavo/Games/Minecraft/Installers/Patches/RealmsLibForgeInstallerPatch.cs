/*
 * Installer patch that creates an empty library folder under the install root. It applies only to
 * one game version combined with a narrow range of ModLoaderType.Forge versions.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Dratavo.Domain.Minecraft.ModLoader;

namespace Dratavo.Games.Minecraft.Installers.Patches
{
    internal sealed class RealmsLibForgeInstallerPatch : IForgeInstallerPatch
    {
        private static readonly Version MinForgeVersion = new Version(27, 0, 22);
        private static readonly Version MaxForgeVersion = new Version(27, 0, 60);
        private const string kRealmsLibraryDirectoryPath = "libraries/com/mojang/realms/1.14.17";

        public string Name => "RealmsLib";

        public bool AppliesTo(MinecraftGameInstance instance, MinecraftModLoaderVersion modloader)
        {
            // Uses an exact string match, so a null instance or any other game version, such as
            // 1.14.4, is rejected.
            if (instance?.GameVersion != "1.14.3")
            {
                return false;
            }

            if (modloader?.Type != ModLoaderType.Forge)
            {
                return false;
            }

            // A version string that Version cannot parse, for example one with a suffix such as
            // 27.0.25-beta, is treated as not applicable.
            if (!Version.TryParse(modloader.ForgeVersion, out var forgeVersion))
            {
                return false;
            }

            // Both bounds are inclusive: 27.0.22 and 27.0.60 apply, but 27.0.61 does not.
            return forgeVersion >= MinForgeVersion && forgeVersion <= MaxForgeVersion;
        }

        public Task ApplyAsync(ForgeInstallerPatchContext context)
        {
            // Only the folder is created and no file is placed in it. CreateDirectory does nothing
            // when the folder already exists, so applying the patch twice has no further effect.
            Directory.CreateDirectory(Path.Combine(context.InstallRoot, kRealmsLibraryDirectoryPath));
            return Task.CompletedTask;
        }
    }
}
