/*
 * Mutable result holding a name, profile image path and modpack project id.
 */
namespace Dratavo.Domain.Modpacks
{
    public class McInstallModpackResult
    {
        public string Name { get; set; }
        public string ProfileImagePath { get; set; }
        public int ModpackProjectId { get; set; }
    }
}
