/*
 * Holds Palworld file names and install-relative paths used by the scanner and the UE4SS
 * prerequisite check: the UE4SS files whose presence counts as installed, accepted mod extensions,
 * and binaries folders.
 */
using Dratavo.Domain.Games;
using Dratavo.Domain.Mods.Directory;
using Dratavo.Radium.DirectoryAndFileStructure;
namespace Dratavo.Games.Palworld
{
    public class PalworldConstants
    {
        private const string xInput = "xinput1_3.dll";
        private const string settingsIni = "UE4SS-settings.ini";

        public static readonly string[] Ue4ssFileNames =
        [
            xInput,
            settingsIni,
        ];

        public static readonly string[] SupportedModFileExtensions = [".pak"];
        public static readonly string kPalworldScriptsFolderRelativePath = @"Pal\Binaries\Win64\Mods";
        /// <summary>
        /// Folder under the game install where UE4SS is extracted and where IsInstalled looks for
        /// its files and the Mods subfolder.
        /// </summary>
        public static readonly string kUe4ssPath = @"Pal\Binaries\Win64";
    }
}
