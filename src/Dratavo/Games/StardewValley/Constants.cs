/*
 * Holds the file and folder names and the project id that the launcher, the prerequisite detector
 * and the prerequisite service of this game share.
 */
namespace Dratavo.Games.StardewValley
{
    internal class Constants
    {
        internal static readonly int kSmapiProjectId = 898372;

        internal const string SMAPIMacOSFileName = "StardewModdingAPI";
        internal const string SMAPILinuxFileName = "StardewModdingAPI";
        internal const string SMAPIWindowsFileName = "StardewModdingAPI.exe";
        internal const string SMAPIInternalFolder = "smapi-internal";
        internal const string DisabledMask = ".disabled";
    }
}
