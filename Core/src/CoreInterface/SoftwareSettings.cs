/*
 * Reads, writes and deletes application-wide values in the software database's settings table,
 * each keyed by the name of a DbTools.Keys member.
 */
using DataBase.SoftwareDataBase;

namespace Core.CoreInterface
{
    public class SoftwareSettings
    {
        private SoftwareDataBase _sftwareDataBase;
        public SoftwareSettings( SoftwareDataBase softwareDataBase )
        {
            _sftwareDataBase = softwareDataBase;
            _sftwareDataBase.SettingsTable.CreateTableIfNotExists();

        }
        public string GetValue( DbTools.Keys key )
        {
            // Uses the same enum-name key format as DeviceSettings, so values are addressed by
            // member name.
            return _sftwareDataBase.SettingsTable.GetValue(key.ToString("G"));
        }
        public void InsertUpdateInfo(DbTools.Keys key, string value)
        {
            _sftwareDataBase.SettingsTable.InsertOrUpdate(key.ToString("G"), value);
        }
        public void Delete(DbTools.Keys key)
        {
            _sftwareDataBase.SettingsTable.Delete( key.ToString("G") );
        }
    }
}
