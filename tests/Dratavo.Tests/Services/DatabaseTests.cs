/*
 * Opens a SQLite database in a per-test folder the same way the program does: pick the SQLite
 * provider, run migrations on the file, then initialize SqliteService on it. The tests then check
 * the migrated schema and WAL mode, a rerun of migrations, transaction rollback, the SQL carried
 * by errors, and calls made before initialization or after disposal.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Dratavo.Db;
using Dratavo.Db.Database;
using Dratavo.Db.Migrations;
using Dratavo.TechService.IO;
using Xunit;

namespace Dratavo.Tests.Services
{
    public class DatabaseTests : IDisposable
    {
        /// <summary>
        /// The folder is not created here. The database path lies under a "database" subfolder that
        /// the test never creates itself.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "dratavo-db-" + Guid.NewGuid().ToString("N"));
        private readonly RecordingLogger _logger = new RecordingLogger();

        private string DbPath => Path.Combine(_dir, "database", "app.db");

        private SqliteService Open()
        {
            // As the program's DatabaseInitializationService starts: provider first, then migrations.
            SQLitePCL.Batteries_V2.Init();
            // Freezing the provider keeps the provider selected by Init for every later connection
            // in the process.
            SQLitePCL.raw.FreezeProvider(true);
            // Migrations run on the file path before SqliteService opens it, matching the order in
            // the comment above.
            new MigrationService(_logger, new FileSystemService(), new RecordingSentry()).RunMigrations(DbPath);
            var service = new SqliteService(_logger);
            // Open is synchronous, so initialization is awaited by blocking.
            service.InitializeAsync(DbPath).GetAwaiter().GetResult();
            return service;
        }

        [Fact]
        public async Task MigrationsCreateTheTablesOnANewFileInWalModeAndRunOnce()
        {
            using (var db = Open())
            {
                Assert.True(db.Capabilities.IsWalEnabled);
                var tables = await db.QueryAsync<string>("SELECT name FROM sqlite_master WHERE type = 'table'");
                // Subset checks that the three named tables are among the tables found. Extra
                // tables such as SchemaVersions are allowed.
                Assert.Subset(tables.ToHashSet(), new[] { "project_operations", "minecraft_servers", "minecraft_custom_skins" }.ToHashSet());

                // A second migration run on the same file must leave exactly one row in
                // SchemaVersions.
                new MigrationService(_logger, new FileSystemService(), new RecordingSentry()).RunMigrations(DbPath);
                Assert.Equal(1, await db.ExecuteScalarAsync<int>("SELECT COUNT(*) FROM SchemaVersions"));
            }
        }

        [Fact]
        public async Task TransactionRollsBackWhenTheWorkFailsAndErrorsCarryTheSql()
        {
            using (var db = Open())
            {
                const string insert = "INSERT INTO minecraft_servers (Id, Name) VALUES (@Id, @Name)";
                // The work inserts one row and then throws. The same exception must come out, and
                // the count below must be 0 because the insert was rolled back.
                await Assert.ThrowsAsync<InvalidOperationException>(() => db.ExecuteInTransactionAsync<int>(tx =>
                {
                    tx.Execute(insert, new { Id = "a", Name = "A" });
                    throw new InvalidOperationException("stop");
                }));
                Assert.Equal(0, await db.ExecuteScalarAsync<int>("SELECT COUNT(*) FROM minecraft_servers"));

                // A failing statement surfaces as SqliteServiceException carrying the exact SQL
                // text that failed.
                var error = await Assert.ThrowsAsync<SqliteServiceException>(() => db.ExecuteAsync("INSERT INTO missing_table VALUES (1)"));
                Assert.Equal("INSERT INTO missing_table VALUES (1)", error.SqlQuery);
            }
        }

        [Fact]
        public async Task CallsBeforeInitializeOrAfterDisposeFail()
        {
            // Before InitializeAsync, calls fail with InvalidOperationException. After Dispose
            // they fail with ObjectDisposedException.
            var db = new SqliteService(_logger);
            await Assert.ThrowsAsync<InvalidOperationException>(() => db.ExecuteAsync("SELECT 1"));
            db.Dispose();
            await Assert.ThrowsAsync<ObjectDisposedException>(() => db.QueryAsync<int>("SELECT 1"));
        }

        public void Dispose()
        {
            // An IOException while deleting is ignored, so cleanup cannot fail a test that has
            // already passed.
            try { Directory.Delete(_dir, true); } catch (IOException) { }
        }
    }
}
