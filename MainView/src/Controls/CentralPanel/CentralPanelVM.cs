/*
 * Controls which panels of the central area are shown, switching between a settings mode and a
 * normal live mode. Setting IsSettingsChecked runs OnModeChanged. That method switches the
 * settings panel, right header, centre circle, performance panel and autostart visibilities
 * together, updates the devices view's add/remove visibility and raises ContentChangedEvent. The
 * settings panel view model reports back through two events: a menu selection adjusts the
 * add/remove visibility, and the exit event clears IsSettingsChecked to return to normal mode. A
 * grid width command passes the measured width on to GridWidthChangedEvent subscribers.
 */
using Lib.Command;
using Lib.SystemComponentModel;
using Logger;
using MainView.Controls.Autostart;
using MainView.Controls.DevicesControl;
using MainView.Controls.Performance;
using MainView.Controls.SettingsControl.MainSettingsPanel;
using MainView.Controls.SettingsControl.Structures;
using System;
using System.Windows;
using System.Windows.Input;

namespace MainView.Controls.CentralPanel
{
    public class CentralPanelVM : InotifyBase
    {
        #region Properties

        private Visibility _settingsAndLogMenuVisibility;
        private Visibility _centerCircleVisibility;
        private Visibility _loggingPanelVisiblity;
        private Visibility _rightHeaderVisibility;
        private Visibility _settingsPanelVisibility;
        private Visibility _performancePanelVisibility;
        private Visibility _autoStartVisibility;
        private bool _isSettingsChecked;
        private bool _isPlayAnimation;

        #endregion

        public event EventHandler<GridSizeEventArgs> GridWidthChangedEvent;
        public event EventHandler<ContentChangedArgs> ContentChangedEvent;

        public MainSettingsPanelVM MainSettingsVM { get; set; }
        public PerformanceViewModel PerformanceVM { get; set; }
        public DevicesVM DevicesVM { get; set; }
        public AutostartVM AutostartVM { get; set; }

        /// <summary>
        /// DevicesVM must be assigned before IsSettingsChecked is set at the end, because that
        /// setter runs OnModeChanged, which writes DevicesVM.AddRemoveVisibility. Assigning false
        /// is what puts the panels into their first normal-mode visibilities.
        /// </summary>
        public CentralPanelVM(DevicesVM devicesVM)
        {
            DevicesVM = devicesVM;
            PerformanceVM = new PerformanceViewModel();
            MainSettingsVM = new MainSettingsPanelVM();
            AutostartVM = new AutostartVM();
            // These subscriptions are made once here and are not removed anywhere in this class,
            // so they last as long as MainSettingsVM does.
            MainSettingsVM.MenuSelectedEvent += OnMenuSelected;
            MainSettingsVM.ExitPressedEvent += OnExitPressed;
            GridWidthChangedCommand = new RelayCommand(GridWidthChanged);
            IsSettingsChecked = false;
        }

        /// <summary>
        /// when a menu item is selected
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="settingsGroup"></param>
        private void OnMenuSelected(object sender, eSettingGroup settingsGroup)
        {
            //add remove components should only be modifiable when adding a new engine
            DevicesVM.AddRemoveVisibility = settingsGroup == eSettingGroup.AddRemoveDevices ? Visibility.Visible : Visibility.Hidden;
        }

        private void OnExitPressed(object sender, EventArgs e)
        {
            // Going through the property instead of the field runs OnModeChanged, which restores
            // the normal-mode panels.
            IsSettingsChecked = false;
        }

        public ICommand GridWidthChangedCommand { get; set; }
        /// <summary>
        /// checks if the available space is still enough for the video display grid
        /// </summary>
        /// <param name="parameters"></param>
        public void GridWidthChanged(object parameters)
        {
            double borderWidth = 0;
            try
            {
                // The command parameter must be a boxed double; any other type throws in this
                // cast, the exception is only logged and no event is raised.
                borderWidth = (double)parameters;
                GridWidthChangedEvent.Invoke(this, new GridSizeEventArgs(borderWidth));
            }
            catch (Exception e)
            {
                Logging.Log(e);
            }
        }

        /// <summary>
        /// Called from the IsSettingsChecked setter before that property's own change notification,
        /// so the panel visibility notifications are raised first.
        /// </summary>
        private void OnModeChanged()
        {
            if (IsSettingsChecked)
            {
                // Add/remove controls are shown only when the currently selected settings group is
                // AddRemoveDevices; SelectedSettings must be non-null whenever settings mode is
                // entered.
                DevicesVM.AddRemoveVisibility = MainSettingsVM.SelectedSettings.EnumType == eSettingGroup.AddRemoveDevices ?
                    Visibility.Visible : Visibility.Hidden;

                SettingsPanelVisibility = Visibility.Visible;
                CenterCircleVisibility = Visibility.Hidden;
                RightHeaderVisibility = Visibility.Visible;
                PerformancePanelVisibility = Visibility.Hidden;
                // Collapsed instead of Hidden, so the autostart panel gives up its layout space in
                // settings mode.
                AutoStartVisibility = Visibility.Collapsed;
            }
            else
            {
                DevicesVM.AddRemoveVisibility = Visibility.Hidden;
                SettingsPanelVisibility = Visibility.Hidden;
                CenterCircleVisibility = Visibility.Visible;
                RightHeaderVisibility = Visibility.Hidden;
                PerformancePanelVisibility = Visibility.Visible;
                AutoStartVisibility = Visibility.Visible;
            }
            // The null check matters during construction, where IsSettingsChecked is set before
            // anything can subscribe.
            if (ContentChangedEvent != null)
            {
                ContentChangedEvent.Invoke(this, new ContentChangedArgs() { IsSettingsOpen = IsSettingsChecked });
            }

        }

        /// <summary>
        /// Settings and Logging Menu Visibility
        /// </summary>
        public Visibility SettingsAndLogMenuVisibility
        {
            get => _settingsAndLogMenuVisibility;
            set
            {
                _settingsAndLogMenuVisibility = value;
                NotifyPropertyChanged();
            }
        }

		public Visibility CenterCircleVisibility
		{
			get => _centerCircleVisibility;
			set
			{
				_centerCircleVisibility = value;
				NotifyPropertyChanged();
			}
		}

		public Visibility LoggingPanelVisiblity
		{
			get => _loggingPanelVisiblity;
			set
			{
				_loggingPanelVisiblity = value;
				NotifyPropertyChanged();
			}
		}

		public Visibility RightHeaderVisibility
		{
			get => _rightHeaderVisibility;
			set
			{
				_rightHeaderVisibility = value;
				NotifyPropertyChanged();
			}
		}

		public Visibility SettingsPanelVisibility
		{
			get => _settingsPanelVisibility;
			set
			{
				_settingsPanelVisibility = value;
				NotifyPropertyChanged();
			}
		}

		public Visibility PerformancePanelVisibility
		{
			get => _performancePanelVisibility;
			set
			{
				_performancePanelVisibility = value;
				NotifyPropertyChanged();
			}
		}
        public Visibility AutoStartVisibility
        {
            get => _autoStartVisibility;
            set
            {
                _autoStartVisibility = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Every assignment, even one that repeats the current value, runs OnModeChanged again and
        /// raises ContentChangedEvent again.
        /// </summary>
        public bool IsSettingsChecked
		{
			get => _isSettingsChecked;
			set
			{
				_isSettingsChecked = value;
                OnModeChanged();
				NotifyPropertyChanged();
			}
		}
		public bool IsPlayAnimation
		{
			get => _isPlayAnimation;
			set
			{
				_isPlayAnimation = value;
				NotifyPropertyChanged();
			}
		}
	}
	public class GridSizeEventArgs : EventArgs
	{
		public GridSizeEventArgs(double width)
		{
			Width = width;
		}

		public double Width { get; set; }
	}
	/// <summary>
	/// Reports whether the settings panel is open after a mode change.
	/// </summary>
	public class ContentChangedArgs
	{
		public bool IsSettingsOpen { get; set; }
	}
}
