/*
 * Applies SQL migration scripts embedded in this assembly to a SQLite database file at a given
 * path, using DbUp. RunMigrations checks the path and creates its parent folder through the file
 * system service. It then switches the database to WAL journal mode on a short-lived connection,
 * and builds and runs a DbUp upgrader on the same connection string. A WAL failure is only logged
 * and sent to Sentry, but a migration failure is logged and rethrown to the caller. DbUpLogger
 * forwards DbUp's progress messages to the application logger.
 */
using System;
using System.Data.Common;
using System.IO;
using Dratavo.Common.Sentry;
using Dratavo.Domain.IO;
using Dratavo.Logging;
using DbUp;
using DbUp.Engine;
using DbUp.Engine.Output;
using Microsoft.Data.Sqlite;

namespace Dratavo.Db.Migrations
{
    /// <summary>
    /// Service used to run database migrations.
    /// </summary>
    public class MigrationService : IMigrationService
    {
        /// <summary>
        /// Handle to the logging service.
        /// </summary>
        private readonly ILogger _logger;
        
        /// <summary>
        /// Handle to the file system service.
        /// </summary>
        private readonly IFileSystemService _fileSystemService;
        
        /// <summary>
        /// Handle to the Sentry service.
        /// </summary>
        private readonly ISentryService _sentryService;

        /// <summary>
        /// Constructor for <see cref="MigrationService"/>.
        /// </summary>
        public MigrationService(ILogger logger, IFileSystemService fileSystemService, ISentryService sentryService)
        {
            _logger = logger;
            _fileSystemService = fileSystemService;
            _sentryService = sentryService;
        }
        
        /// <summary>
        /// Runs database migrations.
        /// </summary>
        /// <param name="databasePath">The path to the database file.</param>
        public void RunMigrations(string databasePath)
        {
            // Null, empty and whitespace-only paths are all rejected with the same exception type.
            if (string.IsNullOrWhiteSpace(databasePath))
            {
                throw new ArgumentNullException(nameof(databasePath));
            }

            // Ensure the directory exists
            EnsureDirectoryExists(databasePath);

            _logger.Info($"Running migrations on: {databasePath}");
            // Mode=ReadWriteCreate lets SQLite create the file if it is missing, which only works
            // because the folder was created first.
            var connectionString = $"Data Source={databasePath};Mode=ReadWriteCreate";
            
            // Ensure WAL mode is enabled before running migrations.
            try
            {
                // WAL mode is set before the upgrader opens its own connections, so the migrations
                // already run with the new journal mode.
                EnableWalMode(connectionString);
            }
            catch (Exception ex)
            {
                // A WAL failure does not stop the run; migrations go ahead in whatever journal
                // mode the file already has.
                _logger.Error(ex, "Failed to enable WAL mode.");
                _sentryService.CaptureException(ex);
            }

            try
            {
                // Each script gets its own transaction, so a failing script is rolled back alone
                // while the scripts before it stay applied.
                var upgrader = DeployChanges.To
                    .SqliteDatabase(connectionString)
                    .WithScriptsEmbeddedInAssembly(typeof(MigrationService).Assembly)
                    .WithTransactionPerScript()
                    .LogTo(new DbUpLogger(_logger))
                    .Build();

                var result = upgrader.PerformUpgrade();

                // DbUp reports failure through the result rather than by throwing, so the error is
                // rethrown here to reach the caller.
                if (!result.Successful)
                {
                    _logger.Error(result.Error, "Migration failed.");
                    throw result.Error;
                }

                _logger.Info("Migrations completed successfully.");
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Migration failed.");
                // The catch logs any exception from building or running the upgrader and rethrows
                // it unchanged, so the caller always sees the failure.
                throw;
            }
        }

        /// <summary>
        /// Ensure the directory for the database file exists.
        /// </summary>
        private void EnsureDirectoryExists(string databasePath)
        {
            // For a bare file name such as "app.db" this is empty, so no folder is created and the
            // file lands in the working directory; for "data/app.db" it is "data".
            var directory = Path.GetDirectoryName(databasePath);
            if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
            {
                _fileSystemService.CreateFolder(directory);
            }
        }

        /// <summary>
        /// Enables WAL mode on the SQLite database.
        /// </summary>
        private void EnableWalMode(string connectionString)
        {
            using (var connection = new SqliteConnection(connectionString))
            {
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    // SQLite stores WAL mode in the database file itself, so setting it once on
                    // this connection also applies to later connections.
                    command.CommandText = "PRAGMA journal_mode=WAL;";
                    command.ExecuteNonQuery();
                }
            }
            _logger.Info("WAL mode enabled.");
        }
    }

    /// <summary>
    /// DbUp logger adapter.
    /// </summary>
    internal class DbUpLogger : IUpgradeLog
    {
        private readonly ILogger _logger;

        public DbUpLogger(ILogger logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// DbUp's trace and debug levels both map to Debug, and each Write method maps to the same
        /// level as its Log counterpart.
        /// </summary>
        public void LogTrace(string format, params object[] args) => _logger.Debug(string.Format(format, args));
        public void LogDebug(string format, params object[] args) => _logger.Debug(string.Format(format, args));
        public void LogInformation(string format, params object[] args) => _logger.Info(string.Format(format, args));
        public void LogWarning(string format, params object[] args) => _logger.Warn(string.Format(format, args));
        public void LogError(string format, params object[] args) => _logger.Error(string.Format(format, args));
        public void LogError(Exception ex, string format, params object[] args) => _logger.Error(ex, string.Format(format, args));
        public void WriteInformation(string format, params object[] args) => _logger.Info(string.Format(format, args));
        public void WriteWarning(string format, params object[] args) => _logger.Warn(string.Format(format, args));
        public void WriteError(string format, params object[] args) => _logger.Error(string.Format(format, args));
    }
}
