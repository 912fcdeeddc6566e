/*
 * Carries a device ID string and a profile index together as one settable pair, set by the
 * constructor and changeable afterwards.
 */
using Core.Processes;
using UIControls.Sliders;
using static UIControls.Button.SwitchControl;

namespace MainView.Controls.SettingsControl.RemoteSettings
{
    public class UpdateParams
    {
        public UpdateParams(string deviceId, int profileIdx)
        {
            DeviceId = deviceId;
            ProfileIndex = profileIdx;
        }

        public string DeviceId { get; set; }
        public int ProfileIndex { get; set; }
    }
}
