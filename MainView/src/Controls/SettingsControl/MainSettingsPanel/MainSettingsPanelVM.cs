/*
 * Hosts the main settings panel. It holds four settings groups, each pairing a view with its view
 * model, and shows the selected group's view through one shared ContentPresenter. Selecting a
 * group switches the IsVisible flags of the old and new view models and raises MenuSelectedEvent.
 * Save and Load are queued as jobs on UIStatic.Processor. Each job sets IsProcessing on the
 * dispatcher for as long as it runs and calls Save or Load on every group's view model. Exit only
 * forwards the press to ExitPressedEvent subscribers.
 */
using Lib.Command;
using Lib.SystemComponentModel;
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Lib;
using Lib.Processors;
using MainView.Controls.SettingsControl.About;
using MainView.Controls.SettingsControl.AddRemoveDevices;
using MainView.Controls.SettingsControl.RemoteSettings;
using MainView.Controls.SettingsControl.SoftwareSettings;
using MainView.Controls.SettingsControl.Structures;
using Core.CoreInterface;
using Logger;
using Lib.SettingsTools;
using MainView.Helper;

namespace MainView.Controls.SettingsControl.MainSettingsPanel
{
    public class ProcessingArgs
    {
        public bool IsProcessing { get; set; }
    }

    public class MainSettingsPanelVM  : InotifyBase
    {
        #region public
        

        public event EventHandler<ProcessingArgs> ProcessingEvent;

        private bool _isProcessing;
        private SettingsGroup _selectedSettings;
        public event EventHandler<EventArgs> ExitPressedEvent;
        public event EventHandler<eSettingGroup> MenuSelectedEvent;
        public ObservableCollection<SettingsGroup> MenuSelections { get; set; }
        private ContentPresenter _settingsContent = new ContentPresenter();
        
        #endregion
        public MainSettingsPanelVM()
        {
            MenuSelections = new ObservableCollection<SettingsGroup>();
            // The order of the groups sets the indices used by Selected: 0 is connection, 1 is
            // detection, 2 is remote and 3 is about. The remote view model is built with true, so
            // its PTZ menu entry is left out.
            MenuSelections.Add(new SettingsGroup(new AddRemoveDevicesView(), new AddRemoveDevicesVM(), "connectionIcon")
            {
                Name = "CONNECTION",
                EnumType=eSettingGroup.AddRemoveDevices
            });
            MenuSelections.Add(new SettingsGroup(new SoftwareSettingsView(), new SoftwareSettingsVM(), "detectIcon")
            {
                Name = "DETECTION",
                EnumType = eSettingGroup.SoftwareSettings
            });
            MenuSelections.Add(new SettingsGroup(new RemoteView(), new RemoteVM(true), "cameraIcon")
            {
                Name = "REMOTE",
                EnumType = eSettingGroup.DeviceSettings
            });
            MenuSelections.Add(new SettingsGroup(new AboutView(), new AboutVM(), "infoIcon")
            {
                Name = "ABOUT",
                EnumType = eSettingGroup.About
            });
            // Assigning through the property runs OnSelectionChanged, so the first group's view is
            // shown in SettingsContent before any user action.
            SelectedSettings = MenuSelections[0];
            SaveCommand = new RelayCommand(Save);
            LoadCommand = new RelayCommand(Load);
            ExitCommand = new RelayCommand(Exit);
            SelectedCommand = new RelayCommand(Selected);
        }
        #region SelectedCommand
        public ICommand SelectedCommand { get; set; }
        /// <summary>
        /// The command parameter is converted to a menu index, so "2" selects the REMOTE group. A
        /// non-numeric or out-of-range parameter throws, the exception is logged, and the selection
        /// stays as it was.
        /// </summary>
        public void Selected(object parameters)
        {
            try
            {

                int selectIdx = Convert.ToInt32(parameters);
                SelectedSettings = MenuSelections[selectIdx];
            }
            catch (System.Exception ex)
            {
                Logger.Logging.Log(ex);
            }
        }
        #endregion
        #region SaveCommand
        public ICommand SaveCommand { get; set; }
        public void Save(object parameters)
        {
            try
            {
                UIStatic.Processor.AddJob(new JobItem<bool>(SaveData, true), false);
            }
            catch (System.Exception ex)
            {
                Logging.Log(ex);
            }
        }
        #endregion
        #region LoadCommand
        public ICommand LoadCommand { get; set; }
        public void Load(object parameters)
        {
            try
            {
                // A load is queued only while an engine is selected, because LoadData dereferences
                // CoreStatic.SelectedEngine directly.
                if (CoreStatic.SelectedEngine != null)
                {
                    UIStatic.Processor.AddJob(new JobItem<bool>(LoadData, true), false);
                }
            }
            catch (System.Exception ex)
            {
                Logging.Log(ex);
            }
        }

        #endregion
        #region Methods
        /// <summary>
        /// Calls each group's Save in menu order. The finally block resets IsProcessing even if one
        /// of those saves throws, and the exception then leaves this job.
        /// </summary>
        private bool SaveData(bool param)
        {

            DispatcherService.Invoke(() => IsProcessing = true);
            try
            {
                foreach (SettingsGroup settingsGroup in MenuSelections)
                {
                    if (settingsGroup.ViewModel != null)
                    {
                        settingsGroup.ViewModel.Save();
                    }
                }
            }
            finally
            {
                DispatcherService.Invoke(() => IsProcessing = false);
            }
            return true;
        }

        /// <summary>
        /// The whole load runs inside one dispatcher call. The engine, remote and software settings
        /// are reloaded first, then every group's view model is loaded with profile index 0. Any
        /// failure is rethrown wrapped in a device-level message, with IsProcessing reset in the
        /// finally block.
        /// </summary>
        private bool LoadData(bool param)
        {
            DispatcherService.Invoke(() => IsProcessing = true);
            try
            {
                DispatcherService.Invoke(() => {
                    CoreStatic.SelectedEngine.Settings.Load();
                    CoreStatic.SelectedEngine.Live.RemoteSettings.Load();
                    CoreStatic.SoftwareSettings.Load();
                    foreach (SettingsGroup settingsGroup in MenuSelections)
                    {
                        if (settingsGroup.ViewModel != null)
                        {
                            settingsGroup.ViewModel.Load(0);
                        }
                    }
                    
                });
            }
            catch (Exception ex)
            {
                throw new Exception("Could not load data for this device.", ex);
            }
            finally
            {
                DispatcherService.Invoke(() => IsProcessing = false);
            }
            return true;
        }
        #endregion
        #region ExitCommand
        public ICommand ExitCommand { get; set; }
        public void Exit(object parameters)
        {
            try
            {
                // An exception thrown here or by a subscriber is logged and does not propagate to
                // the command.
                ExitPressedEvent.Invoke(this, new EventArgs());
            }
            catch (System.Exception ex)
            {
                Logging.Log(ex);
            }
        }
        #endregion
        #region SelectedSettings
        public SettingsGroup SelectedSettings
        {
            get
            {
                return _selectedSettings;
            }
            set
            {
                // OnSelectionChanged runs before the field is updated so it still receives the
                // previous group to hide. The new value must be non-null because its ViewModel is
                // dereferenced.
                OnSelectionChanged(_selectedSettings, value);
                _selectedSettings = value;
                NotifyPropertyChanged("SelectedSettings");
            }
        }
        #endregion
        #region IsProcessing
        public bool IsProcessing
        {
            get
            {
                return _isProcessing;
            }
            set
            {
                _isProcessing = value;
                NotifyPropertyChanged("IsProcessing");
            }
        }
        #endregion
        /// <summary>
        /// One presenter is reused for every group; only its Content is swapped when the selection
        /// changes.
        /// </summary>
        public ContentPresenter SettingsContent
        {
            get { return _settingsContent; }
            set { _settingsContent = value; NotifyPropertyChanged("SettingsContent"); }
        }



        private void OnSelectionChanged(SettingsGroup oldValue, SettingsGroup newValue)
        {
            newValue.ViewModel.IsVisible = true;
            if(oldValue != null)
            {
                oldValue.ViewModel.IsVisible = false;
            }
            SettingsContent.Content = newValue.View;
            if (MenuSelectedEvent != null)
            {
                MenuSelectedEvent.Invoke(this, newValue.EnumType);
            }
        }



    }
}
