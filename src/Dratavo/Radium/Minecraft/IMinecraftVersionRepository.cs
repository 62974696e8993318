/*
 * Minecraft version store: it is initialized with flags for required data and remote cache
 * updates, has its cache refreshed on demand, and is queried by string key.
 */
using System.Threading.Tasks;
using Dratavo.Domain.Minecraft;
using Dratavo.Domain.Minecraft.Version;

namespace Dratavo.Radium.Minecraft
{
    public interface IMinecraftVersionRepository
    {
        Task InitializeAsync(bool requireData, bool updateRemoteCache);

        Task UpdateCacheAsync(bool force);

        Task<MinecraftGameVersion> GetByKeyAsync(string key);
    }
}
