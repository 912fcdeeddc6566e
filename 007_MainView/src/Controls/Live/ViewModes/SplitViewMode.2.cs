using Core.CoreInterface;
using Core.Processes;
using Core.Processes.Structures;
using MainView.Controls.FrameHostControl;
using MainView.Controls.Live.Structures;
using MainView.Controls.VideoDisplay;
using MainView.Helper;
using System;
using System.Data.Common;
using System.Runtime.CompilerServices;
using System.Windows;

namespace MainView.Controls.Live.ViewModes
{
    public class SplitViewMode : ViewModeBase, IViewMode
    {
        FrameHostVM _frameHostVM;
        bool _isShowAll = false;
        public eLiveMode Mode
        {
            get;set;       
        }
        public SplitViewMode(FrameHostVM frameHostVM, bool isShowAll)
        {
            _isShowAll = isShowAll;
            _frameHostVM = frameHostVM;
            _frameHostVM.SelectedChangedEvent += OnSelectedChanged;
            CoreStatic.SelectedEngineChangedEvent+= OnSelectedEngineChanged;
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
            CoreStatic.SelectEngine(((e.Selected as VideoDisplayView).DataContext as VideoDisplayViewModel).ContentId);
        }
        private void SetSelection(String deviceId)
        {
            DispatcherService.Invoke(() => {
                foreach (FrameworkElement frameUid in _frameHostVM.Frames)
                {
                    var vidioDisplayVm = frameUid.DataContext as VideoDisplayViewModel;
                    vidioDisplayVm.IsSelected = deviceId == vidioDisplayVm.ContentId;
                }
                
            });
        }
        protected override bool Create(string id)
        {
            var allEngines = CoreStatic.GetAllEngines();
            DispatcherService.Invoke(() =>
            {
                _frameHostVM.Frames.Clear();
                foreach (ProcessingEngine engine in allEngines)
                {
                    if ((_isShowAll) ||
                         (engine.Settings.CaptureStatus.Value == eCaptureStatus.Show) ||
                         (engine.Settings.CaptureStatus.Value == eCaptureStatus.Selected) )
                    {
                        VideoDisplayView videoView = new VideoDisplayView();
                        var model = new VideoDisplayViewModel(engine);
                        videoView.DataContext = model;
                        model.IsSelected = (engine.DeviceId == CoreStatic.GetSelectedId());
                        _frameHostVM.Frames.Add(videoView);
                    }
                }

            });
            return true;
        }
        

        protected override bool Release(string id)
        {
            DispatcherService.Invoke(() =>
            {
                foreach(FrameworkElement frameUid in _frameHostVM.Frames)
                {
                    (frameUid.DataContext as VideoDisplayViewModel).UnRegisterEngine();
                    frameUid.DataContext = null;
                }
                _frameHostVM.Frames.Clear();  
            });
            return true;
        }
        protected override bool SetDevice(string deviceId)
        {
            return true;
        }
        internal void SetShowAll(bool isShowAll)
        {
            _isShowAll = isShowAll;
        }
    }
}
