using System;
using System.Linq.Expressions;

using SQLite;
namespace SQLite
{
    /// <summary>
    /// Represents an error when SQLite is being used.
    /// </summary>
    public class SQLiteException : Exception
    {
        protected SQLiteException(SQLite3.Result r, string message)
            : base(message)
        {
            Result = r;
        }

        /// <summary>
        /// Gets the transaction result.
        /// </summary>
        public SQLite3.Result Result { get; private set; }

        /// <summary>
        /// Creates db exeption by code.
        /// </summary>
        /// <param name="r"></param>
        /// <param name="message"></param>
        /// <returns></returns>
        public static SQLiteException New(SQLite3.Result r, string message)
        {
            return new SQLiteException(r, message);
        }
    }
}
