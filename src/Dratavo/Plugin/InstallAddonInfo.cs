/*
 * Holds the game instance GUID, addon id and file id for an addon install.
 */
namespace Dratavo.Plugin
{
    public class InstallAddonInfo
    {
        public string gameInstanceGuid { get; set; }
        public int addonId { get; set; }
        public int fileId { get; set; }
    }
}
