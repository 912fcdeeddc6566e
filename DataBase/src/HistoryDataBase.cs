/*
 * Opens one device's history SQLite file in a given folder, creating the file on request, and
 * exposes its HistoryTable. The file is the device id plus ".sqlite" inside the folder. _loadedDb
 * records the folder that is loaded now, so a repeat call for the same folder returns true at once
 * without reconnecting. Loading another folder replaces HistoryTable.
 */
using DataBase.Tables;
using System;
using System.Data.SQLite;
using System.IO;

namespace DataBase
{
    public class HistoryDataBase
    {
        public string _deviceId;

        public HistoryTable HistoryTable { get; set; }

        /// <summary>
        /// Folder that HistoryTable currently points at; it stays empty until a load succeeds.
        /// </summary>
        string _loadedDb = string.Empty;

        public HistoryDataBase(string deviceId)
        {
            _deviceId = deviceId;
        }

        public string DbPath => _loadedDb;

        public bool CreateIfNotExists(string dbFolder)
        {
            if (_loadedDb == dbFolder)
                return true;

            string destFilePath = GetFullPath(dbFolder);
            // Only a missing file is created, so existing data is kept; TryLoad then attaches to
            // the file and makes sure the table exists.
            if (false == File.Exists(destFilePath))
                SQLiteConnection.CreateFile(destFilePath);

            return TryLoad(dbFolder);
        }

        public bool TryLoad(string dbFolder)
        {
            if (_loadedDb == dbFolder)
                return true;

            string destFilePath = GetFullPath(dbFolder);

            // If the file is missing, HistoryTable and _loadedDb keep their previous values and
            // false is returned.
            if (File.Exists(destFilePath ))
            {
                HistoryTable = new HistoryTable("Data Source=" + destFilePath + ";Version=3;New=False;Compress=False");
                // Runs on every switch, so a newly created empty file gets its history table
                // before any query.
                HistoryTable.CreateHistoryTableIfNotExists();
                _loadedDb = dbFolder;
                return true;
            }

            return false;
        }

        private string GetFullPath(string folderPath)
        {
            return Path.Combine(folderPath, _deviceId + ".sqlite");
        }
    }
}
