/*
 * Mutable install request whose InstallSource is held as a plain int.
 */
namespace Dratavo.Domain.Modpacks.Install
{
    public class InstallModpackArgs
    {
        public int GameId { get; set; }
        public int FileId { get; set; }
        public string Name { get; set; }
        public int InstallSource { get; set; }
    }
}
