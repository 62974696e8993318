using System.Threading.Tasks;
using Dratavo.Domain.Modpacks.Create;

namespace Dratavo.Games.Minecraft.Modpack
{
    /// <summary>
    /// Service for creating a modpack
    /// </summary>
    public interface IMinecraftModpackInstallService
    {
        /// <summary>
        /// Create a modpack instance inside a temporary folder and return the temp path
        /// </summary>
        /// <param name="args">Args for creating a modpack instance</param>
        /// <returns>A folder path of the modpack instance</returns>
        Task<string> CreateModpackAsync(CreateModpackArgs args);
    }
}
