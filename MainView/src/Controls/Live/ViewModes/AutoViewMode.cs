/*
 * Automatic mode: Create and Release hand off to VideoDisplayManager, which binds engines to the
 * 3D displays and starts or stops the organizer. SetDevice does nothing. The display pool is built
 * once, in the constructor.
 */
using MainView.Control3D;
using MainView.Controls.Live.AutoMode;
using MainView.Controls.Live.Structures;

namespace MainView.Controls.Live.ViewModes
{
    public class AutoViewMode : ViewModeBase, IViewMode
    {
        private VideoDisplayManager _videoDisplayManager;

        public eLiveMode Mode { get; set; } = eLiveMode.Automatic;

        public AutoViewMode(Control3DViewModel control3d)
        {
            _videoDisplayManager = new VideoDisplayManager(control3d);
        }

        protected override bool Create(string id)
        {
            _videoDisplayManager.AddDisplays();
            return true;
        }

        protected override bool Release(string id)
        {
            _videoDisplayManager.RemoveDisplays();
            return true;
        }

        protected override bool SetDevice(string deviceId)
        {
            return true;
        }
    }
}
