using System.Collections.Generic;

namespace Dratavo.Db.Database
{
    /// <summary>
    /// Minimal synchronous executor abstraction exposed to work delegates
    /// running inside <see cref="ISqliteService.ExecuteInTransactionAsync{TResult}"/>.
    /// </summary>
    public interface ISqliteExecutor
    {
        /// <summary>
        /// Executes a SQL command inside the active transaction.
        /// </summary>
        int Execute(string sql, object parameters = null);

        /// <summary>
        /// Executes a scalar SQL command inside the active transaction.
        /// </summary>
        T ExecuteScalar<T>(string sql, object parameters = null);

        /// <summary>
        /// Executes a query inside the active transaction and materializes the results.
        /// </summary>
        IEnumerable<T> Query<T>(string sql, object parameters = null);
    }
}
