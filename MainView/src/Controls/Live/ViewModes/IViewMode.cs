/*
 * Contract for a live view mode: a mode value plus per-id set, create and release calls.
 */
using MainView.Controls.Live.Structures;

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
