/*
 * Plain data contract holding a success flag, a mod name and id, and an error string.
 */
namespace Dratavo.Radium.DesktopService.Features.Mods.Contracts
{
    public class RemoveProjectsFromModpackResponse
    {
        public bool success { get; set; }

        public string modName { get; set; }

        public int modId { get; set; }

        public string error { get; set; }
    }
}
