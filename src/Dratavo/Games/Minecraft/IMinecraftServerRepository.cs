/*
 * Async storage contract for server records: add many records in one call, read all of them, or
 * delete a batch by id.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Dratavo.Db.Models;

namespace Dratavo.Games.Minecraft
{
    public interface IMinecraftServerRepository
    {
        Task AddManyAsync(IEnumerable<MinecraftServerDatabaseModel> servers);
        Task<IEnumerable<MinecraftServerDatabaseModel>> GetAllAsync();
        Task DeleteAsync(IEnumerable<string> ids);
    }
}
