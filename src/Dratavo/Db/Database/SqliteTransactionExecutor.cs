/*
 * Runs Dapper calls on one caller-supplied connection and transaction, so every statement issued
 * through the same instance joins that transaction and commits or rolls back with it. Each call
 * catches any failure and rethrows it as a SqliteServiceException carrying the SQL, the
 * JSON-serialized parameters and the SQLite version.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Dapper;
using Microsoft.Data.Sqlite;

namespace Dratavo.Db.Database
{
    /// <summary>
    /// Synchronous executor bound to a single open connection with an active transaction.
    /// Used exclusively by <see cref="SqliteService.ExecuteInTransactionAsync{TResult}"/>.
    /// </summary>
    internal class SqliteTransactionExecutor : ISqliteExecutor
    {
        private readonly SqliteConnection _connection;
        /// <summary>
        /// Not owned here: SqliteService opens the connection, begins this transaction and disposes
        /// both after the work delegate returns.
        /// </summary>
        private readonly IDbTransaction _transaction;
        private readonly string _sqliteVersion;

        public SqliteTransactionExecutor(SqliteConnection connection, IDbTransaction transaction, string sqliteVersion)
        {
            _connection = connection;
            _transaction = transaction;
            // A null version becomes "unknown" so wrapped errors always carry a version label.
            _sqliteVersion = sqliteVersion ?? "unknown";
        }

        public int Execute(string sql, object parameters = null)
        {
            try
            {
                return _connection.Execute(sql, parameters, _transaction);
            }
            catch (Exception ex)
            {
                throw Wrap("SQLite execute failed.", sql, parameters, ex);
            }
        }

        public T ExecuteScalar<T>(string sql, object parameters = null)
        {
            try
            {
                return _connection.ExecuteScalar<T>(sql, parameters, _transaction);
            }
            catch (Exception ex)
            {
                throw Wrap("SQLite execute scalar failed.", sql, parameters, ex);
            }
        }

        public IEnumerable<T> Query<T>(string sql, object parameters = null)
        {
            try
            {
                // ToArray reads every row inside the try, so reader errors are wrapped too and no
                // lazy sequence outlives the transaction.
                return _connection.Query<T>(sql, parameters, _transaction).ToArray();
            }
            catch (Exception ex)
            {
                throw Wrap("SQLite query failed.", sql, parameters, ex);
            }
        }

        private SqliteServiceException Wrap(string message, string sql, object parameters, Exception ex)
        {
            return new SqliteServiceException(
                message,
                sql,
                SqliteServiceException.SerializeParameters(parameters),
                _sqliteVersion,
                ex);
        }
    }
}
