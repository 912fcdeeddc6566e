using MainView.Controls.FrameHostControl;
using MainView.Controls.VideoDisplay;
using MainView.Helper;
using MainView.Positioning;
using Core.CoreInterface;
using Core.Processes;
using System.Collections.Generic;
using System.Windows.Controls;
using MainView.Controls.Live.Structures;

namespace MainView.Controls.Live.ViewModes
{
    public class SplitViewMode : ViewModeBase, IViewMode
    {
        FrameHostVM _frameHostVM;
        bool _isShowAll;

        public eLiveMode Mode { get; set; } = eLiveMode.MultiSplit;

        public SplitViewMode(FrameHostVM frameHostVM, bool isShowAll)
		{
            _frameHostVM = frameHostVM;
            _isShowAll = isShowAll;
        }

        public void SetShowAll(bool isShowAll)
        {
            _isShowAll = isShowAll;
        }

        protected override bool Create(string id)
        {
            var res = Refresh();
            CoreStatic.SelectEngine(id);
            return res;
        }

        private bool Refresh()
        {
            List<ProcessingEngine> engines = CoreStatic.GetAllEngines();
            DispatcherService.Invoke(() =>
            {
                _frameHostVM.Frames.Clear();
                foreach (var engine in engines)
                {
                    VideoDisplayView display = new VideoDisplayView();
                    display.DataContext = new VideoDisplayViewModel(engine);
                    _frameHostVM.Frames.Add(display);
                }
            });
            return true;
        }

        protected override bool Release(string id)
        {
            DispatcherService.Invoke(() =>
            {
                foreach (var child in _frameHostVM.Frames)
                {
                    (child.DataContext as VideoDisplayViewModel).UnRegisterEngine();
                }
                _frameHostVM.Frames.Clear();
            });
            return true;
        }

        protected override bool SetDevice(string deviceId)
        {
            CoreStatic.SelectEngine(deviceId);
            if (Mode == eLiveMode.MultiSplit) return Refresh();
            else return true;
        }
    }
}
