using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Dratavo.TechService.Database
{
    /// <summary>
    /// Service for managing SQLite database operations.
    /// Provides a lightweight, file-based database.
    /// </summary>
    public interface ISqliteService : IDisposable
    {
        /// <summary>
        /// Initializes the database service with the specified database file path.
        /// Creates the database directory if it doesn't exist.
        /// </summary>
        /// <param name="databasePath">Path to the SQLite database file</param>
        /// <returns>A task that completes when initialization is done</returns>
        Task InitializeAsync(string databasePath);

        /// <summary>
        /// Executes a query and returns results as a list of objects.
        /// </summary>
        /// <typeparam name="T">Type of objects to return</typeparam>
        /// <param name="sql">SQL query</param>
        /// <param name="parameters">Query parameters (anonymous object)</param>
        /// <returns>List of results</returns>
        Task<List<T>> QueryAsync<T>(string sql, object parameters = null);

        /// <summary>
        /// Executes a scalar query (returns single value).
        /// </summary>
        /// <typeparam name="T">Type of value to return</typeparam>
        /// <param name="sql">SQL query</param>
        /// <param name="parameters">Query parameters (anonymous object)</param>
        /// <returns>Query result</returns>
        Task<T> ExecuteScalarAsync<T>(string sql, object parameters = null);

        /// <summary>
        /// Executes a non-query SQL statement (INSERT, UPDATE, DELETE).
        /// </summary>
        /// <param name="sql">SQL statement</param>
        /// <param name="parameters">Query parameters (anonymous object)</param>
        /// <returns>Number of rows affected</returns>
        Task<int> ExecuteAsync(string sql, object parameters = null);
    }
}
