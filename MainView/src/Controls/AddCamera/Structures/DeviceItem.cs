/*
 * Holds a device's id, name and OnvifPort as strings for binding. Each setter first compares the
 * new value with the stored one. It raises a property-changed notification only on a real change,
 * so assigning the same string again does not refresh bound views.
 */
using Lib.SystemComponentModel;
using MainView.Control3D.Structures;

namespace MainView.Controls.AddCamera.Structures
{
    public class DeviceItem : InotifyBase
    {
        private string _deviceId;
        public string DeviceId
        {
            get => _deviceId;
            set
            {
                // This is an ordinary string equality check, so assigning an equal string, or null
                // over null, is ignored.
                if (_deviceId != value)
                {
                    _deviceId = value;
                    NotifyPropertyChanged(nameof(DeviceId));
                }
            }
        }

        private string _name;
        public string Name
        {
            get => _name;
            set
            {
                if (_name != value)
                {
                    _name = value;
                    NotifyPropertyChanged(nameof(Name));
                }
            }
        }

        private string _onvifPort;
        public string OnvifPort
        {
            get => _onvifPort;
            set
            {
                if (_onvifPort != value)
                {
                    _onvifPort = value;
                    NotifyPropertyChanged(nameof(OnvifPort));
                }
            }
        }
    }
}
