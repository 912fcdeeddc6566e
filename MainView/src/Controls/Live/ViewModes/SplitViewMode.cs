/*
 * Split mode: one frame per engine, limited to Connected or Connecting engines unless show-all is
 * set. Selection is kept in step both ways: clicking a frame selects its engine in the core, and a
 * core selection change updates each frame's IsSelected.
 */
using MainView.Controls.FrameHostControl;
using MainView.Controls.VideoDisplay;
using MainView.Helper;
using MainView.Positioning;
using Core.CoreInterface;
using Core.Processes;
using Core.Processes.Structures;
using System;
using System.Collections.Generic;
using System.Windows;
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
            // These subscriptions stay in place while the mode is inactive. Because the frame host
            // is shared with SingleViewMode, OnSelectedEngineChanged also updates that mode's
            // frame.
            _frameHostVM.SelectedChangedEvent += OnSelectedChanged;
            CoreStatic.SelectedEngineChangedEvent += OnSelectedEngineChanged;
        }

        /// <summary>
        /// Only stores the flag; it takes effect on the next Refresh.
        /// </summary>
        public void SetShowAll(bool isShowAll)
        {
            _isShowAll = isShowAll;
        }

        private void OnSelectedEngineChanged(object sender, SelectedProcessingEngEventArgs e)
        {
            if (_frameHostVM.Frames.Count > 0 )
            {
                SetSelection(e.GetDeviceId());
            }
            
        }

        private void OnSelectedChanged(object sender, SelectedItemArgs e)
        {
            // Frames that are not a VideoDisplayView, or that lack a VideoDisplayViewModel, are
            // ignored.
            var vm = (e.Selected as VideoDisplayView)?.DataContext as VideoDisplayViewModel;
            if (vm != null)
            {
                CoreStatic.SelectEngine(vm.ContentId);
            }
        }

        private void SetSelection(String deviceId)
        {
            DispatcherService.Invoke(() => {
                foreach (FrameworkElement frame in _frameHostVM.Frames)
                {
                    var vidioDisplayVm = frame.DataContext as VideoDisplayViewModel;
                    if (vidioDisplayVm != null)
                    {
                        // Only frames whose ContentId equals deviceId stay selected, and all
                        // others are cleared.
                        vidioDisplayVm.IsSelected = deviceId == vidioDisplayVm.ContentId;
                    }
                }
                
            });
        }

        /// <summary>
        /// The frames are built before the engine is selected, so the selection handler finds
        /// frames to mark.
        /// </summary>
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
                    // With show-all every engine gets a frame. Otherwise only Connected or
                    // Connecting engines do, so a GpsOnly engine is left out.
                    if ((_isShowAll) ||
                         (engine.Settings.CaptureStatus.Value == eCaptureStatus.Connected) ||
                         (engine.Settings.CaptureStatus.Value == eCaptureStatus.Connecting) )
                    {
                        VideoDisplayView display = new VideoDisplayView();
                        var model = new VideoDisplayViewModel(engine);
                        display.DataContext = model;
                        // Sets the initial highlight from the core selection, since the selection
                        // handler runs only on changes.
                        model.IsSelected = (engine.DeviceId == CoreStatic.GetSelectedId());
                        _frameHostVM.Frames.Add(display);
                    }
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
                    child.DataContext = null;
                }
                _frameHostVM.Frames.Clear();
            });
            return true;
        }

        /// <summary>
        /// Selects the device and, while Mode is MultiSplit, rebuilds the frames.
        /// </summary>
        protected override bool SetDevice(string deviceId)
        {
            CoreStatic.SelectEngine(deviceId);
            if (Mode == eLiveMode.MultiSplit) return Refresh();
            else return true;
        }
    }
}
