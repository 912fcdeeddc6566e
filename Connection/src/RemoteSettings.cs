/*
 * Defines the stored connection settings for one camera as SettingsItem values backed by the given
 * database storage. They cover device name, credentials, host, RTSP and ONVIF ports, MAC address
 * and profile index. The constructor creates all items first and then calls LoadProperties.
 * RemoteConnection reads these values to build service addresses, credentials and RTSP URLs.
 */
using DbTools;
using Lib.SettingsTools;

namespace Connection
{
    public class RemoteSettings : SettingsProperties
    {

        public RemoteSettings(ISettingsDbStorage dbStorage) : base(typeof(RemoteSettings), dbStorage)
        {
            CreateSettings(dbStorage);
            this.LoadProperties();
        }

        public void CreateSettings(ISettingsDbStorage db)
        {
            // Arguments run storage, label, default value, key, group, two nulls and a hint. The
            // defaults matter elsewhere: "No Ip" makes LoadRtsp throw until a real host is stored,
            // an empty RTSP port makes it ask the camera over ONVIF, and "8080" is the ONVIF port
            // used to build service addresses.
            DeviceName = new SettingsItem<string>(db, "Device name:", "no name", Keys.DeviceName, eSettingsGroups.Connection,
                null, null, "eg: Front door, Garage");
            UserName = new SettingsItem<string>(db, "User name:", "user", Keys.UserName, eSettingsGroups.Connection, 
                null, null, "IP camera username");
            Password = new SettingsItem<string>(db, "Password:", "", Keys.Passw, eSettingsGroups.Connection, 
                null, null, "IP camera password");
            Ip = new SettingsItem<string>(db, "IP:", "No Ip", Keys.Ip, eSettingsGroups.Connection,
                null, null, "eg: 192.168.1.21, myDomain.ddns");
            RtspPort = new SettingsItem<string>(db, "RTSP port:", "", Keys.RtspPort, eSettingsGroups.Connection, 
                null, null, "optional if ONVIF available");
            OnvifPort = new SettingsItem<string>(db, "ONVIF Port:", "8080", Keys.OnvifPort, eSettingsGroups.Connection, 
                null, null, "optional, eg: 8080, 80");
            MacAddress = new SettingsItem<string>(db, "MAC Address:", "", Keys.MacAddress, eSettingsGroups.Connection, 
                null, null, "");
             

            // Placed in the Stream group; the default 0 selects the first profile the camera
            // returns, since RemoteConnection indexes GetProfiles results with it.
            ProfileIdx = new SettingsItem<int>(db, "Profile index:", 0, Keys.ProfileIdx, eSettingsGroups.Stream,
                null, null, "");
        }

        public SettingsItem<string> DeviceName { get; set; }

        public SettingsItem<string> UserName { get; set; }

        public SettingsItem<string> Password { get; set; }

        public SettingsItem<string> Ip { get; set; }

        public SettingsItem<string> RtspPort { get; set; }

        public SettingsItem<string> OnvifPort { get; set; }

        public SettingsItem<string> MacAddress { get; set; }

        public SettingsItem<int> ProfileIdx { get; set; }


    }
}
