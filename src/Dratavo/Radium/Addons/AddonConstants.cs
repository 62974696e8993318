/*
 * Holds shared addon constants: a suffix for disabled files, system file names to skip, and three
 * fixed project IDs.
 */
namespace Dratavo.Radium.Addons
{
    public static class AddonConstants
    {
        public const string DisabledFileMask = ".disabled";

        public static readonly string[] AddonBlacklistFiles = new string[]
        {
            "desktop.ini",
            "thumbs.db",
            ".DS_Store",
        };

        public const int kFabricApiModpackId = 306612;

        public const int kQuiltApiModpackId = 634179;

        public const int kForgeLuxorProject = 890573;
    }
}
