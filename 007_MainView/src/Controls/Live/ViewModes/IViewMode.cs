using MainView.Controls.Live.Structures;
using Lib.Connections;

namespace MainView.Controls.Live.ViewModes
{
    interface IViewMode
    {
        eLiveMode Mode { get; set; }

        void SetDeviceAsync(string id);
        void CreateAsync(string id);
        void ReleaseAsync(string id);

    }
}
