using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Dratavo.Logging;
using Dapper;
using Microsoft.Data.Sqlite;

namespace Dratavo.TechService.Database
{
    /// <summary>
    /// Service for managing SQLite database operations.
    /// Provides lightweight, file-based data storage without requiring external services.
    /// </summary>
    public class SqliteService : ISqliteService
    {
        private readonly ILogger _logger;
        private string _connectionString;
        /// <summary>
        /// Volatile because the query methods read this flag without taking the lock.
        /// </summary>
        private volatile bool _isInitialized;
        private bool _isDisposed;
        private readonly object _initLock = new object();

        public SqliteService(ILogger logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// Initializes the database service with the specified database file path.
        /// Creates the database directory if it doesn't exist.
        /// </summary>
        /// <param name="databasePath">Path to the SQLite database file</param>
        /// <returns>A task that completes when initialization is done</returns>
        public Task InitializeAsync(string databasePath)
        {
            // Whitespace-only paths are rejected too, with the same exception as null.
            if (string.IsNullOrWhiteSpace(databasePath))
            {
                throw new ArgumentNullException(nameof(databasePath));
            }

            // The lock makes concurrent callers wait, so only one builds the connection string and
            // the folder is created once.
            lock (_initLock)
            {
                // Setup runs once per instance: a second call returns at once, even with a
                // different path, so the first path stays in use.
                if (_isInitialized)
                {
                    return Task.CompletedTask;
                }

                // Ensure the directory exists
                string directory = Path.GetDirectoryName(databasePath);
                // A bare file name gives an empty directory, meaning the working folder, so
                // nothing is created.
                if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }

                // Build connection string
                SqliteConnectionStringBuilder builder = new SqliteConnectionStringBuilder
                {
                    DataSource = databasePath
                };
                _connectionString = builder.ToString();

                // This flag is set last, after the connection string is assigned, so a caller that
                // sees it true also finds a usable connection string.
                _isInitialized = true;
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Executes a query and returns results as a list of objects.
        /// </summary>
        /// <typeparam name="T">Type of objects to return</typeparam>
        /// <param name="sql">SQL query</param>
        /// <param name="parameters">Query parameters (anonymous object)</param>
        /// <returns>List of results</returns>
        public async Task<List<T>> QueryAsync<T>(string sql, object parameters = null)
        {
            EnsureInitialized();

            // Each call opens and closes its own connection, so no connection is shared between
            // concurrent calls.
            using (SqliteConnection connection = new SqliteConnection(_connectionString))
            {
                await connection.OpenAsync();

                IEnumerable<T> result = await connection.QueryAsync<T>(sql, parameters);
                // The rows are materialised before the connection is disposed, and an empty result
                // gives an empty list.
                return result.ToList();
            }
        }

        /// <summary>
        /// Executes a scalar query (returns single value).
        /// </summary>
        /// <typeparam name="T">Type of value to return</typeparam>
        /// <param name="sql">SQL query</param>
        /// <param name="parameters">Query parameters (anonymous object)</param>
        /// <returns>Query result</returns>
        public async Task<T> ExecuteScalarAsync<T>(string sql, object parameters = null)
        {
            EnsureInitialized();

            using (SqliteConnection connection = new SqliteConnection(_connectionString))
            {
                await connection.OpenAsync();

                // If there are no rows, the default value of T comes back.
                return await connection.ExecuteScalarAsync<T>(sql, parameters);
            }
        }

        /// <summary>
        /// Executes a non-query SQL statement (INSERT, UPDATE, DELETE).
        /// </summary>
        /// <param name="sql">SQL statement</param>
        /// <param name="parameters">Query parameters (anonymous object)</param>
        /// <returns>Number of rows affected</returns>
        public async Task<int> ExecuteAsync(string sql, object parameters = null)
        {
            EnsureInitialized();

            using (SqliteConnection connection = new SqliteConnection(_connectionString))
            {
                await connection.OpenAsync().ConfigureAwait(false);

                return await connection.ExecuteAsync(sql, parameters).ConfigureAwait(false);
            }
        }

        public void Dispose()
        {
            if (_isDisposed)
            {
                return;
            }

            // After disposal, every query method throws ObjectDisposedException, even if
            // InitializeAsync is called again.
            _isDisposed = true;
            _isInitialized = false;
            _connectionString = null;
            
            _logger.Info("SQLite service disposed.");
        }

        private void EnsureInitialized()
        {
            // Disposal is checked before initialisation because Dispose also clears the
            // initialised flag, so the right exception is reported.
            if (_isDisposed)
            {
                throw new ObjectDisposedException(nameof(SqliteService));
            }

            if (!_isInitialized)
            {
                throw new InvalidOperationException(
                    "SQLite service not initialized. Call InitializeAsync first.");
            }
        }
    }
}
