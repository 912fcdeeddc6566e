/*
 * Owns one instance of each of the four view modes and switches between them. ChangeMode releases
 * the current mode and picks the instance for the requested mode. It then creates that mode for
 * the core's selected id and raises ModeChangedEvent. The internal entry points decide which
 * triggers lead to a switch, and most of them rebuild the mode even when it is already active.
 */
using Lib.SystemComponentModel;
using MainView.Control3D;
using MainView.Controls.FrameHostControl;
using MainView.Controls.Live.AutoMode;
using MainView.Controls.Live.Structures;
using MainView.Controls.Live.ViewModes;
using MainView.Helper;
using MainView.Positioning;
using Core.CoreInterface;
using Core.Processes;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Media3D;

namespace MainView.Controls.Live
{
    public class LiveModel : InotifyBase
    {
        private IViewMode _viewMode;
        private Control3DViewModel _control3D;
        private FrameHostVM _frameHostVM;
        private AutoViewMode _autoViewMode;
        private SplitViewMode _splitViewMode;
        private SingleViewMode _singleViewMode;
        private CombinedViewMode _combinedViewMode;

        public event EventHandler<ModeChangedEventArgs> ModeChangedEvent;

        public LiveModel(Control3DViewModel control3d, FrameHostVM frameHostVM, bool isShowAll)
        {
            _control3D = control3d;
            _frameHostVM = frameHostVM;
            _frameHostVM.DoubleClickEvent += OnHostDoubleClick;
            _autoViewMode = new AutoViewMode(_control3D);
            _splitViewMode = new SplitViewMode(_frameHostVM, isShowAll);
            _singleViewMode = new SingleViewMode(_frameHostVM);
            _combinedViewMode = new CombinedViewMode(_control3D);
        } 

        private void OnHostDoubleClick(object sender, EventArgs e)
        {
            // A double-click toggles between Single and MultiSplit. It does nothing before a mode
            // exists, in Automatic mode, or in Combined mode, because neither branch matches.
            if (_viewMode == null || _viewMode.Mode == eLiveMode.Automatic) return;
            if (_viewMode.Mode == eLiveMode.Single) ChangeMode(eLiveMode.MultiSplit);
            else if (_viewMode.Mode == eLiveMode.MultiSplit) ChangeMode(eLiveMode.Single);
        }

        internal void SetMode(eLiveMode mode)
        {
            // Only this entry point skips a switch to the mode that is already active. ChangeMode
            // itself always releases and creates again.
            if (_viewMode != null && _viewMode.Mode == mode) return;
            ChangeMode(mode);
        }

        private void ChangeMode(eLiveMode mode)
        {
            if (_viewMode != null) _viewMode.ReleaseAsync(CoreStatic.GetSelectedId());

            // For a value matching none of these branches, _viewMode keeps the previous instance,
            // which is then created again.
            if (mode == eLiveMode.Automatic) _viewMode = _autoViewMode;
            else if (mode == eLiveMode.MultiSplit) _viewMode = _splitViewMode;
            else if (mode == eLiveMode.Single) _viewMode = _singleViewMode;
            else if (mode == eLiveMode.Combined) _viewMode = _combinedViewMode;

            _viewMode.CreateAsync(CoreStatic.GetSelectedId());
            ModeChangedEvent?.Invoke(this, new ModeChangedEventArgs() { NewMode = mode });
        }

        /// <summary>
        /// Selection changes rebuild only Single and Combined, which build their content from one
        /// selected engine; SplitViewMode follows the selection through its own handlers.
        /// </summary>
        internal void DeviceSelected(eLiveMode mode)
        {
            if (mode == eLiveMode.Single || mode == eLiveMode.Combined) ChangeMode(mode);
        }

        internal void Init(eLiveMode mode)
        {
            ChangeMode(mode);
        }

        /// <summary>
        /// Device status changes rebuild only MultiSplit, whose frame list depends on capture
        /// status.
        /// </summary>
        internal void StatusChanged(eLiveMode mode)
        {
            if (mode == eLiveMode.MultiSplit) ChangeMode(mode);
        }

        internal void Release()
        {
            if (_viewMode != null) _viewMode.ReleaseAsync(CoreStatic.GetSelectedId());
        } 

        internal void ShowAll(bool isShowAll)
        {
            // The flag is stored only while split mode is active, and the mode is rebuilt so that
            // its frame list is refreshed; in other modes the call has no effect.
            if (_viewMode != null && _viewMode.Mode == eLiveMode.MultiSplit)
            {
                _splitViewMode.SetShowAll(isShowAll);
                ChangeMode(eLiveMode.MultiSplit);
            }
        }
       
    }
}
