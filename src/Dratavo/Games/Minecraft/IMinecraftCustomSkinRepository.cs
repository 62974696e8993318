/*
 * Async storage contract for custom skin records, keyed by a uuid plus a per-record id: save one
 * record, list the records for a uuid, delete one, or rename one.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Dratavo.Db.Models;

namespace Dratavo.Games.Minecraft {
    public interface IMinecraftCustomSkinRepository {
        Task SaveAsync(MinecraftCustomSkinDatabaseModel model);
        Task<IEnumerable<MinecraftCustomSkinDatabaseModel>> GetByUuidAsync(string uuid);
        Task DeleteAsync(string uuid, string id);
        Task RenameAsync(string uuid, string id, string name);
    }
}
