/*
 * Gives each device its own key/value table in the software database, named after the device id. A
 * device's table must be created with CreateIfNotExists before InsertOrUpdate or GetValue can use
 * it. The key is the primary key, so each key holds at most one value.
 */
using System;
using System.Data.Common;
using System.Data.SQLite;
using System.Text;

namespace DataBase.SoftwareDataBase.Tables
{
    public class OneDeviceTable : DataBaseBase.DataBaseProxy
    {
        public OneDeviceTable(string connectionString)
        {
            SetConnection(connectionString);
        }

        public void CreateIfNotExists(string deviceId)
        {
            string cmd = @"CREATE TABLE if not exists " + QuoteTableName(deviceId) + " (key VARCHAR(100) PRIMARY KEY, value TEXT)";
            InputCommand(cmd);
        }

        public void DropTable(string deviceId)
        {
            string query = @"DROP TABLE IF EXISTS " + QuoteTableName(deviceId) + ";";
            InputCommand(query);
        }

        public void InsertOrUpdate(string deviceId, string key, string value)
        {
            // Replaces the existing row when the key is already present.
            string query = @"INSERT OR REPLACE INTO " + QuoteTableName(deviceId) + " ( key, value ) values (@key, @value);";
            InputCommand(query, CreateParameter("@key", key), CreateParameter("@value", value));
        }

        public string GetValue(string deviceId, string key)
        {
            string query = @"SELECT value FROM " + QuoteTableName(deviceId) + " WHERE key = @key;";

            return OutPutCommand(query, GetValueReader, CreateParameter("@key", key));
        }
 
        public string GetValueReader(DbDataReader reader)
        {
            // Returns null when the key is missing; otherwise returns the value from the only
            // matching row.
            string value = null;
            if (reader.Read())
            {
                value = reader.GetString(0);
            }

            return value;
        }

        static string QuoteTableName(string deviceId)
        {
            // Wraps the id in single quotes and doubles any embedded single quote: o'ne becomes
            // 'o''ne', and null becomes ''.
            return "'" + (deviceId ?? string.Empty).Replace("'", "''") + "'";
        }
    }
}
