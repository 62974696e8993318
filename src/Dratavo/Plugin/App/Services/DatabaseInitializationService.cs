/*
 * Brings up the local SQLite database. It initializes the SQLitePCLRaw provider and freezes it,
 * then applies migrations to the database file under the app data folder. It hands the same path
 * to the SQLite service and records the reported SQLite version and capability flags as Sentry
 * tags. Dispose forwards disposal to the SQLite service when that service is disposable.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Dratavo.Db;
using Dratavo.Db.Migrations;
using Dratavo.Logging;
using Dratavo.Radium;
using SQLitePCL;
using Dratavo.Common.Sentry;

namespace Dratavo.Plugin.App.Services
{
    public class DatabaseInitializationService : IDatabaseInitializationService, IDisposable
    {
        private readonly ILogger _logger;
        private readonly IMigrationService _migrationService;
        private readonly ISqliteService _sqliteService;
        private readonly ISentryService _sentryService;

        private bool _isDisposed;

        public DatabaseInitializationService(
            ILogger logger,
            IMigrationService migrationService,
            ISqliteService sqliteService,
            ISentryService sentryService)
        {
            _logger = logger;
            _migrationService = migrationService;
            _sqliteService = sqliteService;
            _sentryService = sentryService;
        }

        /// <summary>
        /// Order matters: the provider must be set up before any SQLite use, and migrations run
        /// before the service opens the same file. Any exception propagates to the caller, which
        /// decides whether startup continues.
        /// </summary>
        public async Task InitializeAsync()
        {
            _logger.Info("Initializing SQLite database...");

            // Initialize SQLite provider
            Batteries_V2.Init();

            // Prevent dynamic extension probing/loading on Windows (load only what SQLitePCLRaw ships)
            raw.FreezeProvider(true);

            // Determine database path
            string dbPath = DatabaseConstants.DatabasePath;

            // Run migrations
            _migrationService.RunMigrations(dbPath);

            // Initialize connection manager
            await _sqliteService.InitializeAsync(dbPath);

            // Read only after the service is initialized. Each flag becomes a tag named "sqlite."
            // followed by its key, so a key K is tagged as sqlite.K.
            var capabilities = _sqliteService.Capabilities;

            _sentryService.SetTag("sqlite.version", capabilities.Version);
            foreach (var flag in capabilities.EnumerateFlags())
            {
                _sentryService.SetTag($"sqlite.{flag.Key}", flag.Value);
            }

            _logger.Info($"SQLite database initialized at: {dbPath}");
        }

        /// <summary>
        /// Disposes the SQLite service at most once, and only when it implements IDisposable; later
        /// calls return immediately.
        /// </summary>
        public void Dispose()
        {
            if (_isDisposed)
            {
                return;
            }

            (_sqliteService as IDisposable)?.Dispose();

            _isDisposed = true;
        }

        /// <summary>
        /// Constants for database configuration.
        /// </summary>
        private static class DatabaseConstants
        {
            /// <summary>
            /// Combined with the app data path, the file sits at DataPath/database/app.db, using
            /// the platform's path separator.
            /// </summary>
            public const string DatabaseFolder = "database";
            public const string DatabaseFileName = "app.db";

            /// <summary>
            /// Gets the full path to the database file.
            /// </summary>
            public static string DatabasePath => 
                Path.Combine(RadiumApp.DataPath, DatabaseFolder, DatabaseFileName);
        }
    }
}
