/*
 * Opens the software database in the given folder, creating it if needed, and shares that one
 * instance between device and software settings.
 */
using DataBase.SoftwareDataBase;

namespace Core.CoreInterface.Structures
{
    public class Settings
    {
        public Settings( string settingsFolder )
        {
            SoftwareDataBase softwareDatabase = new SoftwareDataBase(settingsFolder);
            softwareDatabase.CreateDataBaseIfNotExists();
            DeviceSettings = new DeviceSettings(softwareDatabase);
            SoftwareSettings = new SoftwareSettings(softwareDatabase);
        }
        public DeviceSettings DeviceSettings { get; set; }
        public SoftwareSettings SoftwareSettings { get; set; }
    }
}
