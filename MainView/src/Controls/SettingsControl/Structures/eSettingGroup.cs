/*
 * Groups of pages shown in the settings control.
 */
namespace MainView.Controls.SettingsControl.Structures
{
    public enum eSettingGroup
    {
        AddRemoveDevices, DeviceSettings,SoftwareSettings, About
    }
}
