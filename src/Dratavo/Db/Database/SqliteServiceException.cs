using System;
using Microsoft.Data.Sqlite;
using Newtonsoft.Json;

namespace Dratavo.Db.Database
{
    /// <summary>
    /// Exception used by <see cref="SqliteService"/> to report database failures
    /// while carrying the diagnostic context (SQL text, parameters, SQLite version)
    /// of the operation that failed.
    /// </summary>
    public class SqliteServiceException : Exception
    {
        public string SqlQuery { get; }

        public string SqlParams { get; }

        public string SqlVersion { get; }

        /// <summary>
        /// SQLite native error code, extracted from the full inner exception chain
        /// (Dapper may wrap SqliteException). Null when not available.
        /// </summary>
        public int? SqliteErrorCode { get; }

        public SqliteServiceException(
            string message,
            string sqlQuery,
            string sqlParams,
            string sqlVersion,
            Exception innerException)
            : base(BuildMessage(message, innerException), innerException)
        {
            SqlQuery = sqlQuery;
            SqlParams = sqlParams ?? string.Empty;
            SqlVersion = sqlVersion ?? string.Empty;
            // The code is extracted again here because the base constructor needs the message
            // before the constructor body runs.
            SqliteErrorCode = ExtractSqliteErrorCode(innerException);
        }

        private static string BuildMessage(string message, Exception innerException)
        {
            var code = ExtractSqliteErrorCode(innerException);
            return code.HasValue
                ? $"{message} [SQLite Error {code.Value}]"
                : message;
        }

        /// <summary>
        /// Walks the inner exception chain to find a SqliteException.
        /// Dapper may wrap it, so we can't rely on a direct cast of InnerException.
        /// </summary>
        private static int? ExtractSqliteErrorCode(Exception ex)
        {
            while (ex != null)
            {
                // The first SqliteException found from the outermost level inward is the one whose
                // code is used.
                if (ex is SqliteException sqliteEx)
                {
                    return sqliteEx.SqliteErrorCode;
                }

                ex = ex.InnerException;
            }

            return null;
        }

        public static string SerializeParameters(object parameters)
        {
            if (parameters == null)
            {
                // A null parameter object is logged as an empty JSON object, so SqlParams is never
                // blank for parameterless calls.
                return "{}";
            }

            try
            {
                return JsonConvert.SerializeObject(parameters, Formatting.None);
            }
            catch (Exception ex)
            {
                // A serializer failure must not replace the database error being reported. The
                // fallback is still valid JSON, with the message escaped as a JSON string.
                return "{\"serialization_error\":" + JsonConvert.SerializeObject(ex.Message) + "}";
            }
        }
    }
}
