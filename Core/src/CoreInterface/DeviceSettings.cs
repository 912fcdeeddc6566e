/*
 * Stores device records in the shared software database: a devices table lists registered ids, and
 * each device gets its own key/value table. Keys are DbTools.Keys members stored by name.
 */
using DataBase.SoftwareDataBase;
using System.Collections.Generic;

namespace Core.CoreInterface
{
    public class DeviceSettings
    {
        private SoftwareDataBase _sftwareDataBase;
        public DeviceSettings( SoftwareDataBase softwareDataBase )
        {
            _sftwareDataBase = softwareDataBase;
            _sftwareDataBase.DevicesTable.CreateDevicesTableIfNotExists();
        }

        public void CreateUpdateDevice( string deviceId )
        {
            // Registers the id and ensures its per-device table exists before any
            // InsertUpdateDeviceInfo call on it.
            _sftwareDataBase.DevicesTable.InsertOrUpdateIntoDevicesTable( deviceId );
            _sftwareDataBase.OneDeviceTable.CreateIfNotExists( deviceId );
        }

        public string LoadDeviceInfo( string deviceId, DbTools.Keys key )
        {
            // Format "G" gives the enum member's name, which is the key used in the per-device
            // table.
            return _sftwareDataBase.OneDeviceTable.GetValue( deviceId, key.ToString("G") );
        }

        public void RemoveDevice( string deviceId )
        {
            _sftwareDataBase.DevicesTable.Delete(deviceId);
            // Deletes the registry row and drops the device's table, so all its stored values go
            // with it.
            _sftwareDataBase.OneDeviceTable.DropTable(deviceId);
        } 

        public void InsertUpdateDeviceInfo( string deviceId, DbTools.Keys key, string value )
        {
            _sftwareDataBase.OneDeviceTable.InsertOrUpdate(deviceId, key.ToString("G"), value);
        }


        public List<string> LoadSavedDevices()
        {
            return _sftwareDataBase.DevicesTable.SelectAllFromDevicesTable();
        }

        public Lib.Logging.ILogDataStorage GetLogStorage()
        {
            return new LogDataStorage( _sftwareDataBase.LogInfoTable );
        }

    }
}
