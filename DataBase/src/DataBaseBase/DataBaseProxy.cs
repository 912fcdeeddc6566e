/*
 * Base class for the table classes: each holds one SQLite connection string and runs every
 * statement on a fresh connection with its own transaction. A subclass calls SetConnection once in
 * its constructor. After that it uses InputCommand for statements that return nothing and
 * OutPutCommand, with a reader callback, for queries. Because a connection is opened and closed on
 * each call, only the connection string is shared between calls, and each call commits on its own.
 */
using System.Data.Common;
using System.Data.SQLite;

namespace DataBaseBase
{
    public class DataBaseProxy
    {
        /// <summary>
        /// Used by every command; it is null until SetConnection runs, so SetConnection must be
        /// called before any command.
        /// </summary>
        string _connectionString;

        public void SetConnection(string connectionString)
        {
            _connectionString = connectionString;
        }

        public static SQLiteParameter CreateParameter(string name, string value)
        {
            // A null value is stored as an empty string, not SQL NULL, so columns written through
            // this method never hold NULL.
            return new SQLiteParameter(name) { Value = value ?? string.Empty };
        }

        public void InputCommand(string query)
        {
            InputCommand(query, new SQLiteParameter[0]);
        }

        public void InputCommand(string query, params SQLiteParameter[] parameters)
        {
            using (SQLiteConnection connection = new SQLiteConnection(_connectionString))
            {
                connection.Open();
                // The commit only happens after ExecuteNonQuery returns. If it throws, the using
                // blocks dispose the transaction without committing, which rolls it back.
                using (SQLiteTransaction trans = connection.BeginTransaction())
                {
                    using (SQLiteCommand cmd = new SQLiteCommand(query, connection))
                    {
                        cmd.Parameters.AddRange(parameters);
                        cmd.ExecuteNonQuery();
                    }
                    trans.Commit();
                }

                connection.Close();
            }
        }

        public T OutPutCommand<T>(string selectCommand, System.Func<DbDataReader, T> readerMethod)
        {
            return OutPutCommand(selectCommand, readerMethod, new SQLiteParameter[0]);
        }

        public T OutPutCommand<T>(string selectCommand, System.Func<DbDataReader, T> readerMethod, params SQLiteParameter[] parameters)
        {
            T item = default(T);

            using (SQLiteConnection connection = new SQLiteConnection(_connectionString, true))
            {
                connection.Open();
                using (SQLiteTransaction trans = connection.BeginTransaction())
                {
                    using (SQLiteCommand cmd = new SQLiteCommand(selectCommand, connection))
                    {
                        cmd.Parameters.AddRange(parameters);
                        using (SQLiteDataReader reader = cmd.ExecuteReader())
                        {
                            // The callback must read everything it needs here, because the reader
                            // is disposed when this block ends. Its return value is what
                            // OutPutCommand returns after the commit.
                            item = readerMethod(reader);
                        }
                    }

                    trans.Commit();

                }

                connection.Close();
            }

            return item;
        }




    }
}
