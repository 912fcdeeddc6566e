/*
 * View model for the live page. It exposes the mode list, the selected mode, the split filter
 * index, the page visibility and the commands. It forwards mode, selection and status changes to
 * LiveModel only while Visibility is Visible. LiveModel reports each actual switch back through
 * ModeChangedEvent, which writes SelectedMode. Becoming visible initialises the model with
 * SelectedMode, and leaving visibility collapses the frame host and releases the model.
 */
using Lib.Command;
using Lib.Processors;
using Lib.SystemComponentModel;
using MainView.Control3D;
using MainView.Controls.AddCamera;
using MainView.Controls.DevicesControl;
using MainView.Controls.FrameHostControl;
using MainView.Controls.History;
using MainView.Controls.History.Processors;
using MainView.Controls.Live.AutoMode;
using MainView.Controls.Live.Structures;
using MainView.Controls.Live.ViewModes;
using MainView.Controls.SettingsControl.RemoteSettings;
using Core.CoreInterface;
using Core.Processes;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace MainView.Controls.Live
{
    class LiveVM : InotifyBase
    {
        private LiveModel _model;
        public DevicesVM DevicesViewModel { get; set; }
        public ObservableCollection<eLiveMode> Modes { get; set; }
        public RemoteVM RemoteVM { get; set; }
        Control3DViewModel _ctrl3DViewModel = null;
        FrameHostVM _frameHostVM = null;
        private eLiveMode _selectedMode;
        int _multiSelectedIdx;

        public event EventHandler<bool> HidePanelEvent;
        public LiveVM(DevicesVM devicesViewModel, Control3DViewModel ctrl3DViewModel, FrameHostVM frameHostVM)
        {
            RemoteVM = new RemoteVM(false);
            // _multiSelectedIdx still holds its default 0 here, so the initial show-all flag is
            // true only if eMultiModes.ShowAll has the value 0.
            _model = new LiveModel(ctrl3DViewModel, frameHostVM, MultiSelectedIdx ==(int)eMultiModes.ShowAll);
            _model.ModeChangedEvent += OnModeChanged;
            _ctrl3DViewModel = ctrl3DViewModel;
            _frameHostVM = frameHostVM;
            DevicesViewModel = devicesViewModel;
            DevicesViewModel.DeviceStatusChanged += OnDeviceStatusChanged;
            CoreStatic.SelectedEngineChangedEvent += OnSelectionChanged;
            SwitchClickedCommand = new RelayCommand(SwitchClicked);
            ModeSelectedCommand = new RelayCommand(ModeSelected);
            SaveStatusCommand = new RelayCommand(SaveStatus);
            Modes = GetModes();
            // Visibility starts Hidden, so this assignment only stores the mode; OnModeSelected
            // does not reach the model.
            SelectedMode = Modes[0];
        }

        private void OnSelectionChanged(object sender, SelectedProcessingEngEventArgs e)
        {
            // While the page is not visible, selection and device status changes are ignored.
            if (Visibility == Visibility.Visible) _model.DeviceSelected(_selectedMode);
        }

        private void OnModeChanged(object sender, ModeChangedEventArgs e)
        {
            // This write back from LiveModel ends without a loop. For example, picking Single goes
            // setter, then SetMode, then ChangeMode, then this event, then the setter again. The
            // setter finds the value unchanged and stops.
            SelectedMode = e.NewMode;
        }

        private void OnDeviceStatusChanged(object sender, DeviceEventArgs e)
        {
            if (Visibility == Visibility.Visible) _model.StatusChanged(_selectedMode);
        }

        private ObservableCollection<eLiveMode> GetModes()
        {
            var modes = new ObservableCollection<eLiveMode>();
            modes.Add(eLiveMode.MultiSplit);
            modes.Add(eLiveMode.Single);
            modes.Add(eLiveMode.Automatic);
            modes.Add(eLiveMode.Combined);
            SelectedMode = modes.First();
            return modes;
        }

        public eLiveMode SelectedMode
        {
            get
            {
                return _selectedMode;
            }
            set
            {
                // The equality check ends the round trip through ModeChangedEvent, and it also
                // stops re-selecting the current mode from calling the model.
                if (_selectedMode != value)
                {
                    _selectedMode = value;
                    OnModeSelected(value);

                    NotifyPropertyChanged("SelectedMode");
                }
            }
        }

        /// <summary>
        /// There is no equality check here, so every assignment, even of the same value, calls
        /// ShowAll and rebuilds split mode while split mode is active.
        /// </summary>
        public int MultiSelectedIdx
        {
            get { return _multiSelectedIdx; }
            set
            {
                _multiSelectedIdx = value;
                OnMultiModeChanged(value);
                NotifyPropertyChanged("MultiSelectedIdx");
            }
        }

        private void OnMultiModeChanged(int value)
        {
            _model.ShowAll(value == (int)eMultiModes.ShowAll);
        }

        private void OnModeSelected(eLiveMode value)
        {
            if (Visibility == Visibility.Visible)
            {
                // Automatic and Combined use the 3D control instead of the 2D frame host, so the
                // frame host is collapsed for them.
                if (value == eLiveMode.Automatic || value == eLiveMode.Combined) _frameHostVM.Visibility = Visibility.Collapsed;
                else _frameHostVM.Visibility = Visibility.Visible;
                _model.SetMode(value);
            }
        }


        private bool _isReady = false;
        public bool IsReady
        {
            get { return _isReady; }
            set
            {
                _isReady = value;
                NotifyPropertyChanged("IsReady");
            }
        }

        private Visibility _visibProp = Visibility.Hidden;
        public Visibility Visibility
        {
            get
            {
                return _visibProp;
            }
            set
            {
                // An unchanged value returns early, so Init or Release is not repeated.
                if (_visibProp == value) return;
                _visibProp = value;
                OnVisibleChanged(value == Visibility.Visible);
                NotifyPropertyChanged("Visibility");
            }
        }

        private void OnVisibleChanged(bool active)
        {
            if (active)
            {
                // Init goes through ChangeMode, which releases the current mode before creating
                // SelectedMode again.
                _model.Init(SelectedMode);
                if (SelectedMode != eLiveMode.Automatic && SelectedMode != eLiveMode.Combined)
                {
                    _frameHostVM.Visibility = Visibility.Visible;
                }
            }
            else
            {
                _frameHostVM.Visibility = Visibility.Collapsed;
                _model.Release();
            }
        }

        Visibility _settingsVisibility;
        public Visibility SettingsVisibility
        {
            get { return _settingsVisibility; }
            set
            {
                _settingsVisibility = value;
                NotifyPropertyChanged("SettingsVisibility");
            }
        }

        public ICommand SaveStatusCommand { get; set; }

        public void SaveStatus(object parameters)
        {
            try
            {
                UIStatic.Processor.AddJob(new JobItem<bool>(SaveStateAsync, true));
            }
            catch (Exception ex)
            {
                Logger.Logging.Log(ex);
            }
        }

        /// <summary>
        /// Runs as a processor job. Each engine whose capture status is Connected or GpsOnly is
        /// saved with IsAutostart true, and every other engine is saved with false.
        /// </summary>
        private bool SaveStateAsync(bool param)
        {
            foreach (ProcessingEngine engine in CoreStatic.GetAllEngines())
            {
                engine.Settings.IsSaveActive.Save();
                if (engine.Settings.CaptureStatus.Value == Core.Processes.Structures.eCaptureStatus.Connected || engine.Settings.CaptureStatus.Value == Core.Processes.Structures.eCaptureStatus.GpsOnly)
                {
                    engine.Settings.IsAutostart.Value = true;
                }
                else
                {
                    engine.Settings.IsAutostart.Value = false;
                }
                engine.Settings.IsAutostart.Save();
                engine.Settings.IsSaveActive.Save();
            }
            return true;
        }

        public ICommand SwitchClickedCommand { get; set; }
        public void SwitchClicked(object parameters)
        {
            try
            {
                SettingsVisibility = SettingsVisibility == Visibility.Visible ? Visibility.Collapsed : Visibility.Visible;
                // The argument is true when the settings panel has just been collapsed.
                HidePanelEvent(this, SettingsVisibility != Visibility.Visible);
            }
            catch (Exception ex)
            {
                Logger.Logging.Log(ex);
            }
        }

        public ICommand ModeSelectedCommand { get; set; }
        public void ModeSelected(object parameters)
        {
            try
            {
                // The parameter is an index into Modes in the order MultiSplit, Single, Automatic,
                // Combined, so "2" selects Automatic. A non-numeric or out-of-range value throws
                // and is logged.
                var idx = Convert.ToInt32(parameters);
                SelectedMode = Modes[idx];
            }
            catch (Exception ex)
            {
                Logger.Logging.Log(ex);
            }
        }
    }
}
