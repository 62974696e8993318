/*
 * Names the prerequisite detector joins to the game path to check that SMAPI is installed.
 */
namespace Dratavo.Radium.Games.Specs
{
    internal static class StardewValleySpecs
    {
        /// <summary>
        /// Used on Linux as well as macOS.
        /// </summary>
        public const string SMAPIMacOSFileName = "StardewModdingAPI";
        public const string SMAPIWindowsFileName = "StardewModdingAPI.exe";
        public const string SMAPIInternalFolder = "smapi-internal";
    }
}
