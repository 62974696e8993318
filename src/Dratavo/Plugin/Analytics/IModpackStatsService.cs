using System.Collections.Generic;
using System.Threading.Tasks;
using Dratavo.Games.Minecraft;

namespace Dratavo.Plugin.Analytics
{
    /// <summary>
    /// Used to fire summary events when modpack manifest has updated
    /// </summary>
    public interface IModpackStatsService
    {
        /// <summary>
        /// Used to fire update modpack events
        /// </summary>
        Task SendModpackStatsEventAsync(IEnumerable<MinecraftGameInstance> modpacks);
    }
}
