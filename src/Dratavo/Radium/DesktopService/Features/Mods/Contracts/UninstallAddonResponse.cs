/*
 * This is the result of uninstalling one mod: a success flag, error text, and the mod, file and
 * installed-instance identifiers. fileId may be null.
 */
namespace Dratavo.Radium.DesktopService.Features.Mods.Contracts
{
    public class UninstallAddonResponse
    {
        public bool success { get; set; }
        public string modName { get; set; }
        public int modId { get; set; }
        public string error { get; set; }
        public string installedModId { get; set; }
        public int? fileId { get; set; }
        public string fileName { get; set; }
    }
}
