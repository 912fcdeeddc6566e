/*
 * Owns the application-wide softwaredb.sqlite file in a given folder and the table objects that
 * share its connection string. The constructor only builds paths and objects; nothing touches the
 * disk until CreateDataBaseIfNotExists runs. On a new folder, that call must come before any table
 * call.
 */
using System.IO;
using System.Data.SQLite;
using DataBase.SoftwareDataBase.Tables;
using System;

namespace DataBase.SoftwareDataBase
{
    public class SoftwareDataBase
    {
        string _connectionString;
        string _databasePath;
        string _destFolder;

        public DevicesTable DevicesTable { get; set; }
        public OneDeviceTable OneDeviceTable { get; set; }

        public LogInfoTable LogInfoTable { get; set; }

        public TagMappings AnnTagsTable { get; set; }

        public SettingsTable SettingsTable { get; set; }

        public SoftwareDataBase(string destFolder)
        {
            _destFolder = destFolder;
            _databasePath = Path.Combine(destFolder, "softwaredb.sqlite");
            _connectionString = "Data Source=" + _databasePath + ";Version=3;New=False;Compress=False";

            DevicesTable = new DevicesTable(_connectionString);
            OneDeviceTable = new OneDeviceTable(_connectionString);
            LogInfoTable = new LogInfoTable(_connectionString);
            AnnTagsTable = new TagMappings(_connectionString);
            SettingsTable = new SettingsTable(_connectionString);
        }

        public void CreateDataBaseIfNotExists()
        {
            // CreateDirectory does nothing when the folder exists; the call makes sure CreateFile
            // has a parent folder.
            Directory.CreateDirectory(_destFolder);
            if (false == File.Exists(_databasePath))
                SQLiteConnection.CreateFile(_databasePath);


            // Each create is "if not exists", so calling this again is harmless. OneDeviceTable is
            // not created here, because its tables are made per device by
            // OneDeviceTable.CreateIfNotExists.
            DevicesTable.CreateDevicesTableIfNotExists();
            LogInfoTable.CreateLogTableIfNotExists();
            AnnTagsTable.CreateTableIfNotExists();
            SettingsTable.CreateTableIfNotExists();
        }


    }
}
