/*
 * A single global key/value Settings table, with the key as primary key. InsertOrUpdate replaces
 * any existing value, GetValue returns null for a missing key, and Delete removes one key. The
 * table must exist first; SoftwareDataBase.CreateDataBaseIfNotExists creates it.
 */
using System.Data.Common;
using System.Data.SQLite;
using System.Text;

namespace DataBase.SoftwareDataBase.Tables
{
    public class SettingsTable : DataBaseBase.DataBaseProxy
    {
        public SettingsTable(string connectionString)
        {
            SetConnection(connectionString);
        }

        public void CreateTableIfNotExists()
        {
            string cmd = @"CREATE TABLE if not exists Settings (key VARCHAR(100) PRIMARY KEY, value TEXT)";
            InputCommand(cmd);
        }

        public void DropTable()
        {
            string query = @"DROP TABLE IF EXISTS Settings;";
            InputCommand(query);
        }

        public void InsertOrUpdate(string key, string value)
        {
            string query = @"INSERT OR REPLACE INTO Settings ( key, value ) values (@key, @value);";
            InputCommand(query, CreateParameter("@key", key), CreateParameter("@value", value));
        }

        public string GetValue(string key)
        {
            string query = @"SELECT value FROM Settings WHERE key = @key;";

            return OutPutCommand(query, GetValueReader, CreateParameter("@key", key));
        }

        public void Delete(string key)
        {
            string query = @"DELETE FROM Settings WHERE key = @key;";
            InputCommand(query, CreateParameter("@key", key));
        }

        /// <summary>
        /// Reads only the first row; since the key is the primary key, at most one row matches.
        /// </summary>
        public string GetValueReader(DbDataReader reader)
        {
            string value = null;
            if (reader.Read())
            {
                value = reader.GetString(0);
            }
            return value;
        }
    }
}
