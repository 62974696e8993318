using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Dratavo.Db.Database;
using Dapper;

namespace Dratavo.Db
{
    /// <summary>
    /// SQLite database service interface
    /// </summary>
    public interface ISqliteService : IDisposable
    {
        /// <summary>
        /// Capabilities snapshot for the version of SQLite the service is talking to.
        /// </summary>
        SqliteCapabilities Capabilities { get; }

        /// <summary>
        /// Initializes the SQLite database connection and validates the connection
        /// </summary>
        /// <param name="databasePath">Path to the SQLite database file</param>
        /// <exception cref="ArgumentNullException">Thrown when databasePath is null or empty</exception>
        Task InitializeAsync(string databasePath);

        /// <summary>
        /// Queries a collection of records from the database
        /// </summary>
        /// <typeparam name="T">Type of records to retrieve</typeparam>
        /// <param name="sql">SQL query string</param>
        /// <param name="parameters">Optional parameters for the query</param>
        /// <returns>Async task returning collection of records</returns>
        Task<IEnumerable<T>> QueryAsync<T>(string sql, object parameters = null);

        /// <summary>
        /// Executes a scalar SQL command and returns the result
        /// </summary>
        /// <typeparam name="T">Type of scalar value to return</typeparam>
        /// <param name="sql">SQL query string</param>
        /// <param name="parameters">Optional parameters for the query</param>
        /// <returns>Async task returning scalar value</returns>
        Task<T> ExecuteScalarAsync<T>(string sql, object parameters = null);

        /// <summary>
        /// Executes a SQL command and returns the number of affected rows
        /// </summary>
        /// <param name="sql">SQL command string</param>
        /// <param name="parameters">Optional parameters for the command</param>
        /// <returns>Async task returning number of affected rows</returns>
        Task<int> ExecuteAsync(string sql, object parameters = null);

        /// <summary>
        /// Executes <paramref name="work"/> inside a single transaction on a dedicated connection.
        /// All queries launched through the supplied <see cref="ISqliteExecutor"/> share that transaction.
        /// Use this when the logic needs to run multiple SQL statements atomically
        /// without opening and closing connections repeatedly (e.g. bulk upsert, cache rebuild).
        /// </summary>
        /// <typeparam name="TResult">Return type of the work delegate.</typeparam>
        /// <param name="work">Work to be executed.</param>
        /// <returns>Result of <paramref name="work"/>.</returns>
        Task<TResult> ExecuteInTransactionAsync<TResult>(Func<ISqliteExecutor, TResult> work);
    }
}
