/*
 * Keeps the known device ids in a one-column devices table keyed by deviceId. Because inserts use
 * INSERT OR REPLACE, adding an existing id still leaves one row. Delete removes one id and does
 * nothing if it is absent.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.Text;

namespace DataBase.SoftwareDataBase.Tables
{
    public class DevicesTable : DataBaseBase.DataBaseProxy
    {
        public DevicesTable(string connectionString)
        {
            SetConnection(connectionString);
        }

        public void CreateDevicesTableIfNotExists()
        {
            string cmd = "CREATE TABLE if not exists devices (deviceId VARCHAR(100) PRIMARY KEY)";
            InputCommand(cmd);
        }

        public void InsertOrUpdateIntoDevicesTable(string deviceId)
        {
            string query = @"INSERT OR REPLACE INTO devices (deviceId) VALUES (@deviceId);";
            InputCommand(query, CreateParameter("@deviceId", deviceId));
        }

        public List<string> SelectAllFromDevicesTable()
        {
            string query = @"SELECT * FROM devices;";

            return OutPutCommand(query, SelectAllReder);
        }

        /// <summary>
        /// Reads only column 0. An id written from a null argument comes back as an empty string,
        /// because CreateParameter maps null to ''.
        /// </summary>
        List<string> SelectAllReder(DbDataReader reader)
        {
            List<string> deviceIds = new List<string>();

            while (reader.Read())
            {
                string id = reader.GetString(0);
                deviceIds.Add(id);
            }

            return deviceIds;
        }

        public void Delete(string deviceId)
        {
            string query = @"DELETE FROM devices WHERE deviceId = @deviceId;";
            InputCommand(query, CreateParameter("@deviceId", deviceId));
        }
    }
}
