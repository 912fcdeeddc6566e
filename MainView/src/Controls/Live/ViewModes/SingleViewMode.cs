/*
 * Single mode: fills the shared frame host with one video display bound to the core's selected
 * engine. Release unbinds and removes every frame. SetDevice does nothing, because LiveModel
 * rebuilds this mode when the selection changes.
 */
using MainView.Controls.FrameHostControl;
using MainView.Controls.Live.Structures;
using MainView.Controls.VideoDisplay;
using MainView.Helper;
using Core.CoreInterface;
using Core.Processes;
using System.Windows;
using System.Windows.Controls;

namespace MainView.Controls.Live.ViewModes
{
    public class SingleViewMode : ViewModeBase, IViewMode
    {
        FrameHostVM _frameHostVM;

        public eLiveMode Mode { get; set; } = eLiveMode.Single;

		public SingleViewMode(FrameHostVM frameHostVM)
		{
            _frameHostVM = frameHostVM;
        }

        protected override bool Create(string id)
        {
            DispatcherService.Invoke(() =>
            {
                // Clearing first leaves exactly one frame, even when Create runs again for a new
                // selection.
                _frameHostVM.Frames.Clear();
                VideoDisplayView display = new VideoDisplayView();
                // Binds to CoreStatic.SelectedEngine; the id argument is not read.
                display.DataContext = new VideoDisplayViewModel(CoreStatic.SelectedEngine);
                _frameHostVM.Frames.Add(display);
            });
            return true;
        }

        protected override bool Release(string id)
        {
            DispatcherService.Invoke(() =>
            {
                // Every frame is expected to carry a VideoDisplayViewModel; the engine is unbound
                // and the DataContext cleared before the frames are removed.
                foreach (var child in _frameHostVM.Frames)
                {
                    (child.DataContext as VideoDisplayViewModel).UnRegisterEngine();
                    child.DataContext = null;
                }
                _frameHostVM.Frames.Clear();
            });
            return true;
        }

        protected override bool SetDevice(string deviceId)
        {
            return true;
        }
    }
}
