using System.Threading.Tasks;

namespace Dratavo.Games.Minecraft
{
    /// <summary>
    /// Puts a placeholder jar in the Forge mods folder so luxor can find the project.
    /// </summary>
    public interface IFakeLuxorProjectDownloadService
    {
        /// <summary>
        /// Drops a fake .jar into the forge mods directory for luxor to find
        /// </summary>
        Task FakeDownloadForgeLuxorProject(MinecraftGameInstance instance);
    }
}
