/*
 * Stores Minecraft server entries in the minecraft_servers SQLite table through the injected
 * SQLite service, with batch insert-or-replace, full listing and batch deletion by id. The insert
 * statement is built once from a column list, so the model's property names must match the table's
 * column names.
 */
using Dratavo.Db;
using Dratavo.Db.Models;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Dratavo.Games.Minecraft
{
    public class MinecraftServerRepository : IMinecraftServerRepository
    {
        private readonly ISqliteService _sqliteService;

        public MinecraftServerRepository(ISqliteService sqliteService)
        {
            _sqliteService = sqliteService;
        }
        
        public async Task AddManyAsync(IEnumerable<MinecraftServerDatabaseModel> servers)
        {
            // The input is copied to a list so it is enumerated once, and an empty batch returns
            // before the database is called.
            var serverList = servers.ToList();
            if (!serverList.Any())
            {
                return;
            }

            await _sqliteService.ExecuteAsync(InsertSql, serverList);
        }

        public async Task<IEnumerable<MinecraftServerDatabaseModel>> GetAllAsync()
        {
            const string sql = "SELECT * FROM minecraft_servers";
            return await _sqliteService.QueryAsync<MinecraftServerDatabaseModel>(sql);
        }

        public async Task DeleteAsync(IEnumerable<string> ids)
        {
            var idsToDelete = ids.ToList();
            // Returning on no ids avoids running a DELETE with an empty IN list.
            if (!idsToDelete.Any())
            {
                return;
            }

            const string sql = "DELETE FROM minecraft_servers WHERE Id IN @Ids";

            await _sqliteService.ExecuteAsync(sql, new { Ids = idsToDelete });
        }

        /// <summary>
        /// Each entry is used both as a column name and, with an @ prefix, as a parameter name.
        /// </summary>
        private static readonly string[] InsertColumns =
        {
            nameof(MinecraftServerDatabaseModel.Id),
            nameof(MinecraftServerDatabaseModel.Name),
            nameof(MinecraftServerDatabaseModel.Address),
            nameof(MinecraftServerDatabaseModel.ModpackProjectId),
            nameof(MinecraftServerDatabaseModel.ModpackFileId),
            nameof(MinecraftServerDatabaseModel.ThumbnailUrl),
            nameof(MinecraftServerDatabaseModel.Owned),
            nameof(MinecraftServerDatabaseModel.Categories),
        };

        /// <summary>
        /// Static field initializers run in textual order, so InsertColumns must stay declared
        /// above this field or BuildInsertSql would see it as null.
        /// </summary>
        private static readonly string InsertSql = BuildInsertSql();

        private static string BuildInsertSql()
        {
            var cols = string.Join(", ", InsertColumns);
            var parms = string.Join(", ", InsertColumns.Select(c => "@" + c));
            // Produces "INSERT OR REPLACE INTO minecraft_servers (Id, Name, Address, ...) VALUES
            // (@Id, @Name, @Address, ...)".
            return "INSERT OR REPLACE INTO minecraft_servers (" + cols + ") VALUES (" + parms + ")";
        }
    }
}
