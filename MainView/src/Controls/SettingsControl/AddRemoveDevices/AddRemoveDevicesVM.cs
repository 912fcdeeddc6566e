/*
 * Drives the connection settings page for devices. A device reported by the search view model
 * becomes a new engine, with its ONVIF port, IP, MAC and name copied into the engine's remote
 * settings, and that engine is then selected. Core events keep the page in sync. A change to the
 * selected engine rebuilds the settings panel from that engine's device id and its
 * connection-group settings. A change to the engine collection rebuilds DeviceCollection on the
 * dispatcher. Save writes the settings of every engine that has a device id, then the software
 * settings.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Lib.SystemComponentModel;
using MainView.Controls.SettingsControl.MainSettings;
using Core.CoreInterface;
using Core.Processes;
using Lib.Processors;
using Logger;
using Core.ImagingCore;
using MainView.Controls.SettingsControl.SettingItemsPanel;
using MainView.Controls.SettingsControl.Search;
using MainView.Controls.AddCamera;
using Core.Processes.Structures;
using MainView.Controls.AddCamera.Structures;
using Lib.IdGenerator;
using MainView.Controls.LoadControl;
using MainView.Helper;


namespace MainView.Controls.SettingsControl.AddRemoveDevices
{
    public class AddRemoveDevicesVM : InotifyBase,ISettingsVM
    {
        
        #region private
        private ProcessingEngine _selectedDevice;
        #endregion
        #region public

        
        public SearchVM SearchViewModel { get; set; }
        public bool IsVisible { get; set; }
        public SettingsItemsPanelVM SettingsItemsPanelVM { get; set; }
        
        private ObservableCollection<ProcessingEngine> _deviceCollection = new ObservableCollection<ProcessingEngine>();
        #endregion

        #region Methods
        public AddRemoveDevicesVM()
        {
            SearchViewModel = new SearchVM();
            SearchViewModel.AddFoundDeviceEvent += OnAddFoundDevice;
            SettingsItemsPanelVM = new SettingsItemsPanelVM();
            // These are static events, so the handlers stay attached for as long as CoreStatic
            // holds them.
            CoreStatic.EngineCollectionChanged += OnDeviceCollectionChanged;
            CoreStatic.SelectedEngineChangedEvent += OnSelectedChanged;
        }

        private void OnAddFoundDevice(object sender, Search.FoundDevice e)
        {
            DeviceItem deviceItem = new DeviceItem()
            {
                DeviceId = IdGenerator.GenerateId(),
                Name = e.Name
            };
            // Duplicates are detected by MAC address only. Engines with an empty MAC never match,
            // so a found device whose MAC is empty is never rejected.
            if (CoreStatic.GetAllEngines().Any(n => n.Live.RemoteSettings.MacAddress.Value != string.Empty && n.Live.RemoteSettings.MacAddress.Value == e.Mac))
            {
                throw new Exception("This device is already on the list");
            }
            // The remote settings are filled in before the engine is selected, so they are already
            // set when selection handlers run.
            ProcessingEngine engine = CoreStatic.CreateEngine(deviceItem.DeviceId, false);
            engine.Live.RemoteSettings.OnvifPort.Value = e.Onvif;
            engine.Live.RemoteSettings.Ip.Value = e.Ip;
            engine.Live.RemoteSettings.MacAddress.Value = e.Mac;
            engine.Live.RemoteSettings.DeviceName.Value = e.Name;
            CoreStatic.SelectEngine(deviceItem.DeviceId);
        }

        /// <summary>
        /// Remembers the engine reported by the core and rebuilds the settings panel for it.
        /// </summary>
        private void OnSelectedChanged(object sender, SelectedProcessingEngEventArgs e)
        {
            _selectedDevice = e.SelectedProcessingEngine;
            Load();
            
        }

        private void OnDeviceCollectionChanged(object sender, EngineCollectionChnagedArgs e)
        {
            // LoadDevices runs through DispatcherService so the bound collection is changed on the
            // dispatcher's thread.
            DispatcherService.Invoke(()=> { LoadDevices(); });
        }

        /// <summary>
        /// Rebuilds the whole list from the core's engines instead of applying the change described
        /// by the event args.
        /// </summary>
        private void LoadDevices()
        {
            DeviceCollection.Clear();
            foreach (ProcessingEngine device in CoreStatic.GetAllEngines())
            {
                DeviceCollection.Add(device);
            }
        }

        private void OnDeviceSelected(string deviceId)
        {
            Load();
        }
        /// <summary>
        /// The panel is cleared first. With no selection, or when GetEngine returns null for the
        /// remembered id, the panel stays empty. The idx argument is not used here.
        /// </summary>
        public void Load(int idx = 0)
        {

            SettingsItemsPanelVM.Clear();
            if (_selectedDevice != null)
            {
                ProcessingEngine engine = CoreStatic.GetEngine(_selectedDevice.DeviceId);
                if (engine != null)
                {
                    SettingsItemsPanelVM.AddItem(engine.Settings.DeviceId);
                    foreach (var element in engine.Live.RemoteSettings.GetProperties(Lib.SettingsTools.eSettingsGroups.Connection))
                    {
                        SettingsItemsPanelVM.AddItem(element);
                    }
                }
            }
            GC.Collect();
        }

        /// <summary>
        /// Engines whose DeviceId is null are skipped. The software settings are saved once after
        /// the loop, even when there are no engines.
        /// </summary>
        public void Save()
        {
            foreach(var element in CoreStatic.GetAllEngines())
            {
                if (element.DeviceId != null)
                {
                    element.Settings.Save();
                    element.Live.RemoteSettings.Save();
                }
            }
            CoreStatic.SoftwareSettings.Save();
        }


        #endregion

        #region Getters Setters

        /// <summary>
        /// LoadDevices changes the current collection in place, so only replacing the whole
        /// collection raises a property change.
        /// </summary>
        public ObservableCollection<ProcessingEngine> DeviceCollection
        {
            get
            {
                return _deviceCollection;
            }
            set
            {
                _deviceCollection = value;
                NotifyPropertyChanged("DeviceCollection");
            }
        }
        #endregion
    }
}
