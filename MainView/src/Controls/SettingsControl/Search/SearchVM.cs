/*
 * Drives a device search view. LoadDevices empties the list and starts a Discovery run. Each found
 * event adds a FoundDevice, and the completion event clears the loading flag and sets
 * IsNothingFound. Each found device is matched by IP against the running processing engines to
 * pick its display name and mark whether it is new. AddSelected passes a chosen device out through
 * AddFoundDeviceEvent and removes it from the list.
 */
using Connection;
using Connection.Extensions;
using Lib.Command;
using Lib.SystemComponentModel;
using MainView.Helper;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;

namespace MainView.Controls.SettingsControl.Search
{
    public class SearchVM : InotifyBase
    {
        /// <summary>
        /// Created once in the constructor, which also subscribes its two events, so every
        /// LoadDevices call reuses the same Discovery instance and handlers.
        /// </summary>
        private Discovery _discovery;

        private bool _isLoading = false;
        private bool _isNothingFound = false;
        private FoundDevice _selected;

        public ObservableCollection<FoundDevice> FoundDevices { get; set; }

        public event EventHandler<FoundDevice> AddFoundDeviceEvent;

        public SearchVM() 
        {
            LoadCommand = new RelayCommand(LoadDevices);
            AddSelectedCommand = new RelayCommand(AddSelected);

            FoundDevices = new ObservableCollection<FoundDevice>();
            _discovery = new Discovery();
            _discovery.DeviceFoundEvent += OnDeviceFound;
            _discovery.SearchCompletedEvent += OnSearchCompleted;
        }

        private void OnSearchCompleted(object sender, EventArgs e)
        {
            IsLoading = false;
            // Set only when discovery reports completion, so an empty list partway through a
            // search does not show the nothing-found state.
            IsNothingFound = !FoundDevices.Any();
        }

        private void OnDeviceFound(object sender, DiscoveryEventArgs e)
        {
            var engine = GetIfExists(e.IpAddress);
            // If an engine already uses this IP, the device shows that engine's configured device
            // name and gets IsNew false. Otherwise it uses the name reported by discovery and
            // IsNew is true.
            string name = engine != null ? engine.Live.RemoteSettings.DeviceName.Value : e.Name;
            FoundDevice device = new FoundDevice() { Name = name, Onvif = e.OnvifPort, Ip = e.IpAddress, Mac = e.MacAddress, IsNew = engine == null };
            // The Add goes through DispatcherService.Invoke rather than being done directly inside
            // the discovery event handler.
            DispatcherService.Invoke(() => FoundDevices.Add(device));
        }

        /// <summary>
        /// Linear scan over all engines that returns the first whose remote IP string equals the
        /// given one exactly, or null if none match.
        /// </summary>
        private Core.Processes.ProcessingEngine GetIfExists(string ip)
        {
            var engines = Core.CoreInterface.CoreStatic.GetAllEngines();
            foreach (var engine in engines)
            {
                if (engine.Live.RemoteSettings.Ip.Value == ip)
                {
                    return engine;
                }
            }
            return null;
        }

        public ICommand AddSelectedCommand { get; set; }
        public void AddSelected(object parameters)
        {
            try
            {
                // The command parameter is the device IP. A non-string parameter becomes null and
                // then matches only a device whose Ip is null.
                var ip = parameters as string;
                FoundDevice selected = null;
                foreach (var foundDev in FoundDevices)
                {
                    // Without a subscriber nothing is raised and the device stays in the list.
                    // Only the first device with that IP is handed on and removed.
                    if (foundDev.Ip == ip && AddFoundDeviceEvent != null)
                    {
                        AddFoundDeviceEvent.Invoke(this, foundDev);
                        selected = foundDev;
                        break;
                    }
                }
                if (selected != null)
                {
                    FoundDevices.Remove(selected);
                }
            }
            catch (Exception ex)
            {
                // Failures are passed to the shared error handler instead of escaping the command.
                Exceptions.ErrorHandler.Handle(ex, true);
            }
        }

        public ICommand LoadCommand { get; set; }
        public void LoadDevices(object parameters)
        {
            try
            {
                // Flags are reset and the list emptied before discovery starts, so results from an
                // earlier search never mix with the new ones.
                IsNothingFound = false;
                IsLoading = true;
                FoundDevices.Clear();
                _discovery.DiscoverDevices();
            }
            catch (Exception ex)
            {
                Exceptions.ErrorHandler.Handle(ex, true);
            }
        }

        public bool IsLoading
        {
            get { return _isLoading; }
            set
            {
                _isLoading = value;
                NotifyPropertyChanged("IsLoading");
            }
        }

        public bool IsNothingFound
        {
            get { return _isNothingFound; }
            set 
            { 
                _isNothingFound = value; 
                NotifyPropertyChanged("IsNothingFound"); 
            }
        }

        public FoundDevice Selected
        {
            get { return _selected; }
            set 
            {
                _selected = value;
                NotifyPropertyChanged("Selected");
            }
        }

    }

    public class FoundDevice
    {
        public string Name { get; set; }
        public string Onvif { get; set; }
        public string Ip { get; set; }
        public string Mac { get; set; }

        /// <summary>
        /// Defaults to true. OnDeviceFound sets it explicitly from whether a matching engine
        /// exists.
        /// </summary>
        public bool IsNew { get; set; } = true;
    }
}
