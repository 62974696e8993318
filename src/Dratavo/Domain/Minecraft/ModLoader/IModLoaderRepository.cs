/*
 * Mod loader catalogue with async initialization and cache refresh. It returns the index
 * collection as a ConcurrentDictionary keyed by string, one index by key, or the version an index
 * points to.
 */
using System.Collections.Concurrent;
using System.Threading.Tasks;

namespace Dratavo.Domain.Minecraft.ModLoader
{
    public interface IModLoaderRepository
    {
        Task InitializeAsync(bool requireData, bool updateRemoteCache);
        Task UpdateCacheAsync(bool force);
        Task<ConcurrentDictionary<string, MinecraftModLoaderIndex>> GetCollectionAsync();
        Task<MinecraftModLoaderIndex> GetByKeyAsync(string key);
        Task<MinecraftModLoaderVersion> GetModLoaderAsync(MinecraftModLoaderIndex index);
    }
}
