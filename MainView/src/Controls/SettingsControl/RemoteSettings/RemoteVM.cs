/*
 * Edits the remote camera configuration of the core's selected engine, one configuration profile
 * at a time. It follows the selected engine and listens to that engine's ProfileController. When
 * the profiles have loaded, it lists them and selects the active one. Selecting a profile or a
 * menu entry queues LoadSettings on the engine's own job thread. LoadSettings loads the
 * controllers found by reflection on the engine's Live object and turns their definitions into
 * generated controls in SettingItems. Upload queues Save, which writes each controller's settings
 * for the chosen profile and joins any failures into UploadMessage. Checked makes a profile active
 * and restarts a connected stream.
 */
using Connection;
using Connection.Controls.Extensions;
using Connection.Extensions;
using Connection.Structures;
using Connection.Video;
using Connection.VideoSource;
using Logger;
using Lib.Command;
using Lib.SystemComponentModel;
using MainView.Controls.LoadControl;
using MainView.Controls.SettingsControl.RemoteSettings.Structures;
using MainView.Controls.SettingsControl.SettingsGenerator;
using Core.CoreInterface;
using Core.ImagingCore;
using Core.Processes;
using Lib.Processors;
using Lib.SettingsTools;
using MainView.Helper;
using MediaWSDL.Media;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using UIControls.Selection;
using MainView.Controls.SettingsControl.MainSettings;

namespace MainView.Controls.SettingsControl.RemoteSettings
{
    public class RemoteVM : InotifyBase, ISettingsVM
    {
        #region private
        private ProcessingEngine _selectedEngine;
        /// <summary>
        /// This is the profile controller of the selected engine's remote connection. Its
        /// LoadStatusChangedEvent is subscribed only while it is the current one.
        /// </summary>
        private ProfileController _profileControl;
        #endregion
        #region public

        public LoaderViewModel LoaderVM { get; set; }
        public bool IsVisible { get; set; }

        public ObservableCollection<RemoteMenSelection> MenuSelections { get; set; } = new ObservableCollection<RemoteMenSelection>();
        public ObservableCollection<FrameworkElement> SettingItems { get; set; } = new ObservableCollection<FrameworkElement>();


        private int _selectedProfileIdx;
        private RemoteMenSelection _selectedMenu;
        /// <summary>
        /// Holds one entry per loaded profile, in the controller's order, so a position in this
        /// list is also the profile index passed to the controllers.
        /// </summary>
        public ObservableCollection<SelectionItem> _profiles = new ObservableCollection<SelectionItem>();
        #endregion

        /// <summary>
        /// Passing true drops the PTZ entry. Each entry pairs a label with a controller type, and
        /// GetController later matches that type by its simple name.
        /// </summary>
        public RemoteVM( bool isSettingsView = false)
        {
            LoaderVM = new LoaderViewModel();
            LoaderVM.StartLoadEvent += OnStartLoad;
            CoreStatic.SelectedEngineChangedEvent += OnSelectionChanged;
            UploadCommand = new RelayCommand(Upload);
            CheckedCommand = new RelayCommand(Checked);
            MenuSelections.Add(new RemoteMenSelection("Video encoder", typeof(VideoEncoderController )));
            MenuSelections.Add(new RemoteMenSelection("Video source", typeof(VideoSourceController)));
            if (!isSettingsView)
            {
                MenuSelections.Add(new RemoteMenSelection("PTZ config", typeof(Connection.PTZController.PTZController)));
            }
        }

        public ICommand UploadCommand { get; set; }
        public void Upload(object parameters)
        {
            try
            {
                // The job captures the device id and profile index now, so changing the selection
                // afterwards does not change what gets saved. If no engine is selected, the
                // exception is logged and nothing is queued.
                _selectedEngine.Live.GetThread().AddJob(new JobItem<UpdateParams>(Save,new UpdateParams(_selectedEngine.DeviceId,SelectedProfileIdx)),false);
            }
            catch (System.Exception ex)
            {
                Logging.Log(ex);
            }
        }
        public ICommand CheckedCommand { get; set; }
        public void Checked(object parameters)
        {
            try
            {
                var profileName = parameters as string;
                // A parameter that is not a string becomes null, and SetActiveProfile then does
                // nothing.
                _selectedEngine.Live.GetThread().AddJob(new JobItem<string>(SetActiveProfile, profileName), false);
            }
            catch (System.Exception ex)
            {
                Logging.Log(ex);
            }
        }

        /// <summary>
        /// Looks up the profile's index by its name in Profiles, and an unknown name yields -1,
        /// which is passed on unchanged. The live connection is restarted only when the capture
        /// status is Connected.
        /// </summary>
        private bool SetActiveProfile(string profileName)
        {
            if (profileName != null)
            {
                int profileIdx = Profiles.ToList().FindIndex(n => n.Name == profileName);
                _profileControl.SetActiveProfile(profileIdx);
                if (_selectedEngine.Settings.CaptureStatus.Value == Core.Processes.Structures.eCaptureStatus.Connected)
                {
                    _selectedEngine.Live.RestartAsync();
                }
            }
            return true;
        }



        /// <summary>
        /// Runs when the loader asks for a load. It throws before anything is requested if no
        /// engine is selected or its ONVIF port is empty. The profile load is requested for
        /// CoreStatic.SelectedEngine's id.
        /// </summary>
        private void OnStartLoad(object sender, EventArgs e)
        {
            UploadMessage = null;
            if (_selectedEngine == null)
                throw new Exception("No device selecteed");
            if (_selectedEngine.Live.RemoteSettings.OnvifPort.Value == string.Empty)
                throw new Exception("ONVIF port is not defined");
            if (_profileControl != null)
            {
                _profileControl.LoadProfilesAsync(CoreStatic.SelectedEngine.DeviceId);
            }
        }

        /// <summary>
        /// Writes to the device only after its profile configuration has loaded successfully;
        /// otherwise this settings-page save does nothing.
        /// </summary>
        public void Save()
        {
            if (_selectedEngine != null && _profileControl?.ConfigLoadStatus == eLoadStatus.Success)
                Upload(null);
        }
        /// <summary>
        /// Runs on the engine's job thread, for the engine found by the captured id. An exception
        /// from saving the remote settings leaves the method, while controller failures are
        /// collected and the loop carries on. Two controllers failing with "A" and "B" leave
        /// UploadMessage as "A", a newline, then "B", and the method returns false.
        /// </summary>
        public bool Save(UpdateParams updateParams)
        {
            UploadMessage = null;
            ProcessingEngine selectedEngine = CoreStatic.GetEngine(updateParams.DeviceId);
            selectedEngine.Live.RemoteSettings.Save();
            List<IController> controllers = GetControllers(selectedEngine.Live);
            foreach (IController control in controllers)
            {
                try
                {
                    control.Save(updateParams.ProfileIndex);
                }
                catch (System.Exception ex)
                {
                    UploadMessage = UploadMessage == null ? ex.Message : UploadMessage + Environment.NewLine + ex.Message;
                }
            }
            return UploadMessage == null;
        }
        
        public void Load(int profileIdx)
        {
        }

       
        

        /// <summary>
        /// A null selection only clears the field, and the existing subscription and displayed
        /// items stay as they were.
        /// </summary>
        private void OnSelectionChanged(object sender, SelectedProcessingEngEventArgs e)
        {
            this._selectedEngine = e.SelectedProcessingEngine;
            if (e.SelectedProcessingEngine != null)
            {
                SubscribeEvents(e.SelectedProcessingEngine.Live.RemoteConnection.ProfileControl);
                UpdateControl();
            }
        }


        /// <summary>
        /// Detaches from the previous controller before attaching to the new one, so status events
        /// arrive from one controller at a time. Passing null leaves nothing attached.
        /// </summary>
        private void SubscribeEvents(ProfileController profControl)
        {
            if (_profileControl != null)
            {
                _profileControl.LoadStatusChangedEvent -= OnLoadStatusChanged;
            }
            _profileControl = profControl;
            if (profControl != null)
            {
                _profileControl.LoadStatusChangedEvent += OnLoadStatusChanged;
            }
        }

        private void OnLoadStatusChanged(object sender, LoadEventArgs e)
        {
            UpdateControl();
        }

        

        /// <summary>
        /// The loader shows Idle when there is no profile controller. Once profiles are loaded,
        /// InitProfiles sets SelectedProfileIdx, which queues a settings load for the active
        /// profile.
        /// </summary>
        void UpdateControl()
        {
            LoaderVM.UpdateControl(_profileControl?.ConfigLoadStatus ?? eLoadStatus.Idle, _profileControl?.Error);
            DispatcherService.Invoke(() =>
            {
                SettingItems.Clear();
                if (_profileControl != null && _profileControl.IsProfileLoaded())
                {
                    InitProfiles(_profileControl.Profiles, _selectedEngine.Live.RemoteSettings.ProfileIdx.Value);

                    ControlVisibility = Visibility.Visible;
                }
                else
                {
                    ControlVisibility = Visibility.Hidden;
                }
            });
        }

        private Visibility _controlVisibility = Visibility.Hidden;

        /// <summary>
        /// With three profiles and activeIdx 1, only the second entry is marked active and
        /// SelectedProfileIdx becomes 1, which starts loading that profile. An out-of-range
        /// activeIdx marks none active and the load is skipped.
        /// </summary>
        private void InitProfiles(List<Profile> profiles,int activeIdx)
        {
            Profiles.Clear();
            for (int i = 0; i < profiles.Count; i++)
            {
                Profile profile = profiles[i];
                Profiles.Add(new SelectionItem()
                {
                    Name = profile.Name,
                    IsActive = activeIdx == i
                });
            }
            SelectedProfileIdx = activeIdx;
        }

        /// <summary>
        /// Loads only when the index lies within Profiles, so -1 or a stale index clears the
        /// message and does nothing else.
        /// </summary>
        private void OnProfileSelected(int index)
        {
            UploadMessage = null;
            if (Profiles != null&&Profiles.Count > index&&index>=0)
            {
                LoadSettingsAsync(index);
            }
        }

        /// <summary>
        /// With a menu entry selected, only the matching controller is loaded; otherwise every
        /// controller is loaded. If several fail, the error kept is the last one. The controls are
        /// built only if the same device is still selected, so results for a device switched away
        /// from are dropped.
        /// </summary>
        private bool LoadSettings(UpdateParams updateParam)
        {
            Exception error = null;
            List<IController> controllers = new List<IController>();
            LoaderVM.UpdateControl(eLoadStatus.Loading, error);
            if (_selectedEngine != null)
            {

                if (SelectedMenu != null)
                {

                    controllers.Add(GetController(_selectedEngine.Live, SelectedMenu.ConfigType));
                }
                else
                    controllers = GetControllers(_selectedEngine.Live);
                foreach (IController controller in controllers)
                {
                    if (!controller.Load(updateParam.ProfileIndex))
                    {
                        error = controller.Error;
                    }
                }
                if (_selectedEngine != null && _selectedEngine.DeviceId == updateParam.DeviceId)
                {
                    CreateSettingsControls(controllers);
                    UpdateLoader(error);

                }
                
            }
            
            return true;
        }

        /// <summary>
        /// Reports Success if any controls were created and Idle otherwise, passing the error along
        /// either way.
        /// </summary>
        private void UpdateLoader(Exception error)
        {
            DispatcherService.Invoke(() =>
            {
                if (SettingItems.Count > 0)
                {
                    LoaderVM.UpdateControl(eLoadStatus.Success,error);
                }
                else
                {
                    LoaderVM.UpdateControl(eLoadStatus.Idle, error);
                }
            });
        }

        /// <summary>
        /// Only controllers whose load succeeded contribute controls, and each generated element
        /// gets a 5-unit margin above and below.
        /// </summary>
        private void CreateSettingsControls(List<IController> controllers)
        {
            DispatcherService.Invoke(() =>
            {
                SettingItems.Clear();
                foreach (IController control in controllers)
                {
                    if (control.LoadState == eLoadStatus.Success)
                    {
                        List<SettingsDeffinition> settingsDeffinitions = control.GetDefinitions();
                        var frameworks = RemoteSettingsGenerator.LoadFrameworks(control, settingsDeffinitions);

                        foreach (var item in frameworks)
                        {
                            item.Margin = new Thickness(0, 5, 0, 5);
                            SettingItems.Add(item);
                        }
                    }
                }
            });
        }


        /// <summary>
        /// Queues the load on the selected engine's own job thread, tagged with its device id so
        /// LoadSettings can tell whether the selection changed meanwhile.
        /// </summary>
        private void LoadSettingsAsync(int index)
        {
            QueueProcessor thread = _selectedEngine.Live.GetThread();
            UpdateParams param = new UpdateParams(_selectedEngine.DeviceId, index);
            thread.AddJob(new JobItem<UpdateParams>(LoadSettings,param),false);
        }


        /// <summary>
        /// Collects the value of each public property of the Live object's runtime type whose
        /// declared type implements IController. The resulting order, and so the save and load
        /// order, follows whatever GetProperties returns.
        /// </summary>
        private List<IController> GetControllers(Core.ImagingCore.Live liveMode)
        {
            List<IController> retVal = new List<IController>();
            PropertyInfo[] props = liveMode.GetType().GetProperties();
            foreach (PropertyInfo propertyInfo in props)
            {
                if (typeof(IController).IsAssignableFrom(propertyInfo.PropertyType))
                {
                    IController controller = propertyInfo.GetValue(liveMode, null) as IController;
                    retVal.Add(controller);
                }
            }
            return retVal;
        }
        /// <summary>
        /// Matches on the simple type name, not the full name, and returns the first matching
        /// property's value. It returns null if no property matches.
        /// </summary>
        private IController GetController(Core.ImagingCore.Live liveMode, Type controllerType)
        {
            PropertyInfo[] props = liveMode.GetType().GetProperties();
            foreach (PropertyInfo propertyInfo in props)
            {
                if (propertyInfo.PropertyType.Name == controllerType.Name)
                {
                    IController controller = propertyInfo.GetValue(liveMode, null) as IController;
                    return controller;
                }
            }
            return null;
        }


        public ObservableCollection<SelectionItem> Profiles
        {
            get
            {
                return _profiles;
            }
            set
            {
                _profiles = value;
                NotifyPropertyChanged("Profiles");
            }
        }
        /// <summary>
        /// Every assignment, including one that repeats the current value, runs OnProfileSelected
        /// and so queues a new load.
        /// </summary>
        public int SelectedProfileIdx
        {
            get
            {
                return _selectedProfileIdx;
            }
            set
            {
                _selectedProfileIdx = value;
                OnProfileSelected(value);
                NotifyPropertyChanged("SelectedProfileIdx");
            }
        }
        /// <summary>
        /// Changing the menu reloads the current profile, limited to the chosen controller, or
        /// covering all controllers when the value is null.
        /// </summary>
        public RemoteMenSelection SelectedMenu
        {
            get { return _selectedMenu; }
            set
            {
                _selectedMenu = value;
                OnMenuSelected();
                NotifyPropertyChanged("SelectedMenu");
            }
        }

        private void OnMenuSelected()
        {
            if (Profiles != null && Profiles.Count > SelectedProfileIdx && SelectedProfileIdx >= 0)
            {
                LoadSettingsAsync(SelectedProfileIdx);
            }
        }

        private string _uploadMessage;
        public string UploadMessage
        {
            get
            {
                return _uploadMessage;
            }
            set
            {
                _uploadMessage = value;
                NotifyPropertyChanged("UploadMessage");
            }
        }
        public Visibility ControlVisibility
        {
            get { return _controlVisibility; }
            set
            {
                _controlVisibility = value; 
                NotifyPropertyChanged("ControlVisibility");
            }
        }
    }

    #region Structures
    namespace Structures
    {
        public class RemoteMenSelection
        {
            /// <summary>
            /// GetController matches this type by its Name against the property types of the Live
            /// object.
            /// </summary>
            public Type ConfigType { get; set; }
            public string Name { get; set; }

            public RemoteMenSelection(string menuName, Type configType)
            {
                Name = menuName;
                ConfigType = configType;
            }


        }

    }
    #endregion
}
