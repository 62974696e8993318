/*
 * Shared Palworld settings: the accepted mod file extensions, the scripts folder relative to the
 * install path, the executable name, and the UE4SS options that both the install hooks and the
 * prerequisites service receive.
 */
using Dratavo.Games.Modloader.Ue4ss;
using Dratavo.Games.Palworld.Specifications;
using System.Collections.Generic;

namespace Dratavo.Games.Palworld
{
    internal class Constants
    {
        public static readonly string[] SupportedModFileExtensions = new[] { ".pak" };

        public static readonly string kPalworldScriptsFolderRelativePath = @"Pal\Binaries\Win64\Mods";

        public static readonly string kGameExecutablePath = "Pal";

        public static readonly Ue4ssGameOptions kUe4ssOptions = new(
            Domain.Games.GameId.Palworld,
            kGameExecutablePath,
            Ue4ssLayout.Win64,
            new List<int>
            {
                (int)CategoryClasses.LuaCodeMods,
            },
            new List<int>
            {
                (int)CategoryClasses.LuaCodeMods,
            }
        );

    }
}
