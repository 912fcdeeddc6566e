/*
 * Event payload that names a device by its id and says whether that device should be shown.
 */
using Core.Processes;
using MainView.Control3D.Structures;
using System;

namespace MainView.Controls.AddCamera
{
    public class DeviceEventArgs : EventArgs
    {
        public string DeviceId { get; set; }
        public bool ShowDevice { get; set; }
    }
}
