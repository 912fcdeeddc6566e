/*
 * Keeps one long-lived SQLite connection to a fixed file path and runs commands on it directly,
 * unlike DataBaseProxy's per-call connections. Callers call CreateDataBase, then Open, before any
 * command, and Close at the end. Begin and End wrap a batch of statements in one explicit
 * transaction. This devices table has name, user, password, port and rtsp columns and is separate
 * from the one SoftwareDataBase uses.
 */
using System;
using System.Data.SQLite;
using System.IO;

namespace DataBase
{
    public class SQLBase
    {
        private string _databasePath = @"e:\temp\SurveillanceBase.sqlite";
        /// <summary>
        /// Null until Open runs; every command method uses it.
        /// </summary>
        private SQLiteConnection _dbConnection;

        public void CreateDataBase()
        {
            if (false == File.Exists(_databasePath))
                SQLiteConnection.CreateFile(_databasePath);

        }

        public void Open()
        {
            _dbConnection = new SQLiteConnection("Data Source=" + _databasePath + ";Version=3;New=False;Compress=False", true);
            _dbConnection.Open();
        }

        public void Close()
        {
            _dbConnection.Close();
        }

        public void CreateDeviceTable()
        {
            // This has no "if not exists", so a second call on the same file throws because the
            // table already exists.
            string query = "CREATE TABLE devices (name VARCHAR(40), user VARCHAR(40), password VARCHAR(40), onvifPort VARCHAR(400), rtsp VARCHAR(400) )";

            using SQLiteCommand command = new SQLiteCommand(query, _dbConnection);
            command.ExecuteNonQuery();
        }

        public void InsertIntoDeviceTable(string deviceName, string userName, string passw, string onvifPort, string rtsp)
        {
            string query = "INSERT INTO devices (name, user, password, onvifPort, rtsp) values (@name, @user, @password, @onvifPort, @rtsp);";

            using SQLiteCommand command = new SQLiteCommand(query, _dbConnection);
            // Null arguments are stored as empty strings.
            command.Parameters.AddWithValue("@name", deviceName ?? string.Empty);
            command.Parameters.AddWithValue("@user", userName ?? string.Empty);
            command.Parameters.AddWithValue("@password", passw ?? string.Empty);
            command.Parameters.AddWithValue("@onvifPort", onvifPort ?? string.Empty);
            command.Parameters.AddWithValue("@rtsp", rtsp ?? string.Empty);
            command.ExecuteNonQuery();
        }

        
        public void ExecuteCmd(string query)
        {
            using SQLiteCommand command = new SQLiteCommand(query, _dbConnection);

            command.ExecuteNonQuery();
        }

        /// <summary>
        /// Begin and End send the SQL statements "begin" and "end"; End commits. Inserts between
        /// them share one transaction instead of each committing separately.
        /// </summary>
        public void Begin()
        {
            using SQLiteCommand command = new SQLiteCommand("begin", _dbConnection);
            command.ExecuteNonQuery();
        }

        public void End()
        {
            using SQLiteCommand command = new SQLiteCommand("end", _dbConnection);
            command.ExecuteNonQuery();
        }

    }
}
