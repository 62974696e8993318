/*
 * Stores and manages Minecraft custom skins in the minecraft_custom_skins SQLite table through the
 * injected SQLite service. Rows are looked up by Uuid, and delete and rename match both Id and
 * Uuid, so a row is changed only when its Id is given together with the Uuid it was saved under.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Dratavo.Db;
using Dratavo.Db.Models;

namespace Dratavo.Games.Minecraft
{
    public class MinecraftCustomSkinRepository: IMinecraftCustomSkinRepository
    {
        private readonly ISqliteService _sqliteService;

        public MinecraftCustomSkinRepository(ISqliteService sqliteService)
        {
            _sqliteService = sqliteService;
        }
        
        public async Task SaveAsync(MinecraftCustomSkinDatabaseModel model)
        {
            // INSERT OR REPLACE makes SQLite replace an existing row when the new one breaks a
            // unique or primary key constraint, so saving a skin again overwrites it instead of
            // failing.
            string sql = @"INSERT OR REPLACE INTO minecraft_custom_skins
                  (Id, Uuid, Data, Name, Url, AddedAt, Variant)
                  VALUES (@Id, @Uuid, @Data, @Name, @Url, @AddedAt, @Variant)";

            await _sqliteService.ExecuteAsync(sql, model);
        }

        public async Task<IEnumerable<MinecraftCustomSkinDatabaseModel>> GetByUuidAsync(string uuid)
        {
            string sql = "SELECT Id, Uuid, Data, Name, Url, AddedAt, Variant FROM minecraft_custom_skins WHERE Uuid = @Uuid";

            return await _sqliteService.QueryAsync<MinecraftCustomSkinDatabaseModel>(sql, new { Uuid = uuid });
        }

        public async Task DeleteAsync(string uuid, string id)
        {
            // Matching Uuid as well as Id means an Id given under another Uuid deletes nothing and
            // raises no error.
            string sql = "DELETE FROM minecraft_custom_skins WHERE Id = @Id AND Uuid = @Uuid";

            await _sqliteService.ExecuteAsync(sql, new { Id = id, Uuid = uuid });
        }

        public async Task RenameAsync(string uuid, string id, string name)
        {
            string sql = "UPDATE minecraft_custom_skins SET Name = @Name WHERE Id = @Id AND Uuid = @Uuid";

            await _sqliteService.ExecuteAsync(sql, new { Id = id, Name = name, Uuid = uuid });
        }
    }
}
