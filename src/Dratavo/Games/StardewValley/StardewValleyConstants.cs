/*
 * Holds the SMAPI file and folder names checked in an install folder, and the SMAPI project id
 * listed as the game's prerequisite.
 */
namespace Dratavo.Games.StardewValley {
    public class StardewValleyConstants {
        public StardewValleyConstants() { }

        public const string SMAPIMacOSFileName = "StardewModdingAPI";
        public const string SMAPILinuxFileName = "StardewModdingAPI";
        public const string SMAPIWindowsFileName = "StardewModdingAPI.exe";
        public const string SMAPIInternalFolder = "smapi-internal";
        public static readonly int kSmapiProjectId = 898372;
    }
}
