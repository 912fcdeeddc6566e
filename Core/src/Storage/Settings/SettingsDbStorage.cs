/*
 * Two adapters keep settings as strings by key: one for software-wide settings, one for a single
 * device identified by the id given at construction. Save stores value.ToString() and ignores
 * null. Load returns the default when nothing is stored, parses enums with Enum.Parse, and
 * converts other types with Convert.ChangeType.
 */
using System;

namespace Core.Storage.Settings
{
    public class SoftwareDbStorage : Lib.SettingsTools.ISettingsDbStorage
    {
        private CoreInterface.SoftwareSettings _settings;

        public SoftwareDbStorage(CoreInterface.SoftwareSettings settings)
        {
            this._settings = settings;
        }

        /// <summary>
        /// Software settings need no setup step, so this is empty.
        /// </summary>
        public void CreateDb()
        {
            
        }

        public void Save<T>(DbTools.Keys settingsKey, T value)
        {
            if(value != null)
            _settings.InsertUpdateInfo(settingsKey, value.ToString());
        }

        public T Load<T>(DbTools.Keys settingsKey, T defaultValue)
        {
            string resultS = _settings.GetValue(settingsKey);

            if (resultS == null)
                return defaultValue;

            // Enum.Parse reads back the name that ToString wrote, so a saved enum value
            // round-trips; a string that is not a member name or number throws.
            if(typeof(T).IsEnum == true)
                return (T)Enum.Parse(typeof(T), resultS);

            // ChangeType parses with the current culture, matching the culture ToString used when
            // saving.
            return (T)Convert.ChangeType(resultS, typeof(T)); ;
        }
    }

    public class SettingsDbStorage : Lib.SettingsTools.ISettingsDbStorage
    {
        private CoreInterface.DeviceSettings _deviceSettings;

        string _id;

        public SettingsDbStorage(string deviceId, CoreInterface.DeviceSettings deviceSettings)
        {
            this._id = deviceId;
            this._deviceSettings = deviceSettings;
        }

        public void CreateDb()
        {
            // Creates or updates the device's record for _id so that later per-key saves have a
            // device to attach to.
            _deviceSettings.CreateUpdateDevice(_id);
        }

        public string GetId()
        {
            return _id;
        }

        public void Save<T>(DbTools.Keys settingsKey, T value)
        {
            if (value != null)
                _deviceSettings.InsertUpdateDeviceInfo(_id,settingsKey, value.ToString());
        }

        public T Load<T>(DbTools.Keys settingsKey, T defaultValue)
        {
            string resultS = _deviceSettings.LoadDeviceInfo(_id, settingsKey);

            if (resultS == null)
                return defaultValue;

            if(typeof(T).IsEnum == true)
                return (T)Enum.Parse(typeof(T), resultS);

            return (T)Convert.ChangeType(resultS, typeof(T));
        }
    }
}
