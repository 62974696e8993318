using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.Db.Database;
using Dratavo.Logging;
using Dapper;
using Microsoft.Data.Sqlite;
using Newtonsoft.Json;

namespace Dratavo.Db
{
    /// <summary>
    /// Service for database operations using SQLite.
    /// Each operation opens its own dedicated connection 
    /// to prevent concurrency conflicts and prepared statement reuse issues.
    /// </summary>
    public class SqliteService : ISqliteService
    {
        /// <summary>
        /// Logger instance for logging database operations
        /// </summary>
        private readonly ILogger _logger;
        /// <summary>
        /// Database connection string (instead of persistent connection)
        /// </summary>
        private string? _connectionString;
        /// <summary>
        /// Flag indicating whether the service has been initialized
        /// </summary>
        private volatile bool _isInitialized = false;

        /// <summary>
        /// Semaphore for serializing initialization operations
        /// </summary>
        private readonly SemaphoreSlim _initSemaphore = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Synchronizes access to the database file.
        /// Writers and transactions always take the write lock, so only one writer runs at a time.
        /// Readers take the read lock only when WAL is not enabled, because non-WAL readers
        /// can conflict with writers on the same file.
        /// </summary>
        private readonly ReaderWriterLockSlim _accessLock = new ReaderWriterLockSlim(LockRecursionPolicy.NoRecursion);

        /// <summary>
        /// Capabilities of the SQLite build/version the service is currently connected to.
        /// </summary>
        private SqliteCapabilities _capabilities = SqliteCapabilities.Unknown;

        /// <summary>
        /// Capabilities of the SQLite build/version the service is currently connected to.
        /// </summary>
        public SqliteCapabilities Capabilities => _capabilities;

        /// <summary>
        /// Initializes a new instance of the <see cref="SqliteService"/> class
        /// </summary>
        /// <param name="logger">Logger for operation logging</param>
        public SqliteService(ILogger logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// Initializes the SQLite database connection and validates the connection
        /// </summary>
        /// <param name="databasePath">Path to the SQLite database file</param>
        /// <exception cref="ArgumentNullException">Thrown when databasePath is null or empty</exception>
        public async Task InitializeAsync(string databasePath)
        {
            // Whitespace-only paths are rejected too, and both cases throw ArgumentNullException
            // rather than ArgumentException.
            if (string.IsNullOrWhiteSpace(databasePath))
            {
                throw new ArgumentNullException(nameof(databasePath));
            }

            // Quick check to avoid locking in non-concurrent scenarios
            if (_isInitialized)
            {
                return;
            }

            // Waiting asynchronously keeps concurrent first callers from blocking threads while
            // one of them opens the file.
            await _initSemaphore.WaitAsync();
            try
            {
                // Double-check after acquiring lock to prevent race condition
                if (_isInitialized)
                {
                    return;
                }
                
                // Ensure directory exists
                var directory = Path.GetDirectoryName(databasePath);
                // GetDirectoryName returns an empty string for a bare file name such as "app.db".
                // In that case nothing is created and the file is resolved against the current
                // directory.
                if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }

                // Create connection string
                var connectionStringBuilder = new SqliteConnectionStringBuilder
                {
                    DataSource = databasePath
                };

                // The database file will be created automatically by SQLite if it doesn't exist.

                var connectionString = connectionStringBuilder.ToString();
                
                // Validate connection and obtain SQLite version and journal mode
                string sqliteVersion;
                string journalMode;
                using (var connection = new SqliteConnection(connectionString))
                {
                    await connection.OpenAsync();
                    // A null ServerVersion becomes an empty string, which FromVersion records as
                    // "unknown" and treats as lacking upsert support.
                    sqliteVersion = connection.ServerVersion ?? string.Empty;
                    // Reading journal_mode returns the active mode; WAL mode is persisted
                    // by SQLite and survives across connections, so reading is sufficient here.
                    journalMode = connection.ExecuteScalar<string>("PRAGMA journal_mode;");
                }

                // The connection string and capabilities are assigned before the volatile flag. A
                // thread that sees _isInitialized as true, whether through the fast path or
                // EnsureInitialized, therefore also sees both values. Reordering these lines would
                // let operations start with a null connection string.
                _connectionString = connectionString;
                _capabilities = SqliteCapabilities.FromVersion(sqliteVersion, journalMode);

                _isInitialized = true;
                _logger.Info($"SQLite initialized: {_capabilities}");
            }
            finally
            {
                _initSemaphore.Release();
            }
        }

        /// <summary>
        /// Queries a collection of records from the database
        /// </summary>
        /// <typeparam name="T">Type of records to retrieve</typeparam>
        /// <param name="sql">SQL query string</param>
        /// <param name="parameters">Optional parameters for the query</param>
        /// <returns>Async task returning collection of records</returns>
        public Task<IEnumerable<T>> QueryAsync<T>(string sql, object parameters = null)
            => RunAsTask<IEnumerable<T>>(
                isWrite: false,
                run: connection => connection.Query<T>(sql, parameters).ToArray(),
                errorMessage: "SQLite query failed.",
                sql: sql,
                parameters: parameters);

        /// <summary>
        /// Executes a scalar SQL command and returns the result
        /// </summary>
        /// <typeparam name="T">Type of scalar value to return</typeparam>
        /// <param name="sql">SQL query string</param>
        /// <param name="parameters">Optional parameters for the query</param>
        /// <returns>Async task returning scalar value</returns>
        public Task<T> ExecuteScalarAsync<T>(string sql, object parameters = null)
            => RunAsTask<T>(
                isWrite: false,
                run: connection => connection.ExecuteScalar<T>(sql, parameters),
                errorMessage: "SQLite execute scalar failed.",
                sql: sql,
                parameters: parameters);

        /// <summary>
        /// Executes a SQL command and returns the number of affected rows
        /// </summary>
        /// <param name="sql">SQL command string</param>
        /// <param name="parameters">Optional parameters for the command</param>
        /// <returns>Async task returning number of affected rows</returns>
        public Task<int> ExecuteAsync(string sql, object parameters = null)
            => RunAsTask<int>(
                isWrite: true,
                run: connection => connection.Execute(sql, parameters),
                errorMessage: "SQLite execute failed.",
                sql: sql,
                parameters: parameters);

        /// <summary>
        /// Executes <paramref name="work"/> inside a single transaction on a dedicated connection.
        /// All queries launched through the supplied <see cref="ISqliteExecutor"/> share that transaction.
        /// Use this when the logic needs to run multiple SQL statements atomically
        /// without opening and closing connections repeatedly (e.g. bulk upsert, cache rebuild).
        /// </summary>
        /// <typeparam name="TResult">Return type of the work delegate.</typeparam>
        /// <param name="work">Work to be executed.</param>
        /// <returns>Result of <paramref name="work"/>.</returns>
        public Task<TResult> ExecuteInTransactionAsync<TResult>(Func<ISqliteExecutor, TResult> work)
        {
            try
            {
                // The argument check sits inside the outer try, so a null delegate surfaces as a
                // faulted task rather than a synchronous throw.
                if (work == null)
                {
                    throw new ArgumentNullException(nameof(work));
                }

                EnsureInitialized();

                // Hold the write lock for the whole transaction so that other
                // operations can't interleave with it.
                _accessLock.EnterWriteLock();
                try
                {
                    // The version is captured once so that the executor's exceptions report the
                    // same version for the whole transaction.
                    var sqliteVersion = _capabilities?.Version ?? "unknown";
                    using (var connection = new SqliteConnection(_connectionString!))
                    {
                        connection.Open();
                        using (var tx = connection.BeginTransaction())
                        {
                            var executor = new SqliteTransactionExecutor(connection, tx, sqliteVersion);
                            try
                            {
                                // The delegate runs synchronously while the write lock is held.
                                // Commit happens only if it returns normally, so any thrown
                                // exception, including a wrapped one from the executor, leads to
                                // rollback.
                                var result = work(executor);
                                tx.Commit();
                                return Task.FromResult(result);
                            }
                            catch
                            {
                                try
                                {
                                    // A failing rollback is ignored so that the exception from the
                                    // delegate is the one that propagates. The bare throw below
                                    // keeps that exception's original stack.
                                    tx.Rollback();
                                }
                                catch
                                {
                                    // swallow rollback errors — primary exception path is preserved
                                }

                                throw;
                            }
                        }
                    }
                }
                finally
                {
                    _accessLock.ExitWriteLock();
                }
            }
            catch (Exception ex)
            {
                // This catch covers initialization, lock, open, delegate and commit failures. The
                // returned task is always already completed, because all of the work happened on
                // the caller's thread before the return.
                return Task.FromException<TResult>(ex);
            }
        }

        /// <summary>
        /// Runs a database operation on a fresh connection and exposes the outcome as a task.
        /// Every error surfaces as a faulted task instead of escaping from the async method,
        /// so the synchronous pre-work (initialization checks, argument validation) cannot
        /// bypass the task contract.
        /// </summary>
        private Task<T> RunAsTask<T>(bool isWrite, Func<SqliteConnection, T> run, string errorMessage, string sql, object parameters)
        {
            try
            {
                EnsureInitialized();
                // Run completes synchronously, so the task is already finished when it is
                // returned. Errors are wrapped in SqliteServiceException, while initialization
                // errors stay unwrapped.
                return Task.FromResult(Run(isWrite, run, errorMessage, sql, parameters));
            }
            catch (Exception ex)
            {
                return Task.FromException<T>(ex);
            }
        }

        /// <summary>
        /// Executes a database operation inside a connection.
        /// Handles lock acquisition + connection lifetime + exception wrapping.
        /// </summary>
        private T Run<T>(bool isWrite, Func<SqliteConnection, T> run, string errorMessage, string sql, object parameters)
        {
            // Lock policy:
            //  - Writes always serialize on the write lock (SQLite allows only one writer at a time).
            //  - Reads take the read lock only when WAL is not enabled, because non-WAL readers can
            //    conflict with FULL/DELETE-mode writers. Under WAL the engine already provides a
            //    consistent snapshot per-connection, so reads proceed in parallel.
            bool acquireRead = !isWrite && !_capabilities.IsWalEnabled;
            // acquireRead is computed once, before entering the lock. That way the finally block
            // exits exactly the lock that was entered, even if _capabilities is replaced during
            // the operation.
            if (isWrite)
            {
                _accessLock.EnterWriteLock();
            }
            else if (acquireRead)
            {
                _accessLock.EnterReadLock();
            }
            try
            {
                // Each operation opens its own connection to prevent:
                // 1. Concurrency conflicts when multiple threads access simultaneously
                // 2. "Attempt to write a readonly database" errors from shared connection state
                // 3. Prepared statement reuse issues with Dapper parameter caching
                using (var connection = new SqliteConnection(_connectionString!))
                {
                    connection.Open();
                    // The connection is disposed as soon as run returns, so run must fully
                    // materialize its results first. This is why QueryAsync calls ToArray instead
                    // of returning Dapper's lazy enumerable.
                    return run(connection);
                }
            }
            catch (Exception ex)
            {
                // Open failures and statement failures are both wrapped here. The parameters are
                // serialized to JSON and the engine error code is pulled from the inner chain.
                throw new SqliteServiceException(
                    errorMessage,
                    sql,
                    SqliteServiceException.SerializeParameters(parameters),
                    _capabilities?.Version ?? "unknown",
                    ex);
            }
            finally
            {
                // This mirrors the entry branches above. Exiting a lock that was never entered
                // would throw SynchronizationLockException.
                if (isWrite)
                {
                    _accessLock.ExitWriteLock();
                }
                else if (acquireRead)
                {
                    _accessLock.ExitReadLock();
                }
            }
        }

        /// <summary>
        /// Releases the database connection and disposes resources
        /// </summary>
        public void Dispose()
        {
            // Repeated Dispose calls return immediately, so the lock is disposed at most once.
            if (_isDisposed)
            {
                return;
            }
            _isDisposed = true;
            _isInitialized = false;

            // No persistent connection to close - each operation opens/closes its own
            _connectionString = null;
            // After disposal, Capabilities reports the unknown baseline instead of the last
            // connected version.
            _capabilities = SqliteCapabilities.Unknown;

            // Dispose the read-write lock guarding concurrent access into the DB connection
            try
            {
                // ReaderWriterLockSlim.Dispose throws SynchronizationLockException if any thread
                // still holds the lock.
                _accessLock.Dispose();
            }
            catch (SynchronizationLockException)
            {
                // Defensive: locks may still be held when Dispose races a running query.
                // Dispose is best-effort — swallow and log.
                _logger.Warn("SQLite access lock disposed while held.");
            }

            _logger.Info("SQLite service disposed.");
        }
        /// <summary>
        /// Flag indicating whether the service has been disposed
        /// </summary>
        private bool _isDisposed = false;

        /// <summary>
        /// Ensures the service has been initialized and is not disposed
        /// </summary>
        /// <exception cref="ObjectDisposedException">Thrown when service has been disposed</exception>
        /// <exception cref="InvalidOperationException">Thrown when service has not been initialized</exception>
        private void EnsureInitialized()
        {
            // The disposed check comes first, so a disposed service reports
            // ObjectDisposedException even though Dispose also clears the initialized flag.
            if (_isDisposed)
            {
                throw new ObjectDisposedException(nameof(SqliteService));
            }

            if (!_isInitialized)
            {
                throw new InvalidOperationException("SQLite service not initialized. Call InitializeAsync first.");
            }
        }
    }
}
