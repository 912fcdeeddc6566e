/*
 * Drives the device list: it mirrors the engines held by CoreStatic, keeps the selected device in
 * step with the core's selection in both directions, and runs device commands whose parameter is a
 * device id string. A recurring EventScheduler, started in the constructor, refreshes each
 * engine's InfoStatus text from its capture status and uptime. Start, stop and show commands look
 * the engine up by id and raise DeviceStatusChanged or ShowDisplayChanged, while the record
 * command toggles and saves the engine's recording flag after checking its folder. Errors in
 * commands and selection go to ErrorHandler instead of propagating.
 */
using Core.CoreInterface;
using Core.Processes;
using Core.Processes.Structures;
using Lib.Command;
using Lib.Processes;
using Lib.SystemComponentModel;
using MainView.Controls.AddCamera;
using MainView.Helper;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

namespace MainView.Controls.DevicesControl
{
    public class DevicesVM : InotifyBase
    {
        /// <summary>
        /// Timer source whose ElapsedEvent drives the periodic status refresh in OnElapsedEvent.
        /// </summary>
        EventScheduler _scheduler;
        List<ProcessingEngine> _devices;
        ProcessingEngine _selectedDevice;
        bool _isPlayAnimation;

        #region Event Handlers
        public event EventHandler<DeviceEventArgs> ShowDisplayChanged;
        public event EventHandler<DeviceEventArgs> DeviceStatusChanged;
        #endregion

        /// <summary>
        /// Add and remove controls start hidden until something sets this property.
        /// </summary>
        private Visibility _addRemoveVisibility = Visibility.Hidden;

        //Constructor method
        public DevicesVM()
        {
            //Subscribe to events
            CoreStatic.EngineCollectionChanged += OnEngineCollectionChnaged;
            CoreStatic.EnginesAreReadyEvent    += OnEnginesAreReady;
            CoreStatic.SelectedEngineChangedEvent += OnSelectionChanged;

            //Command bindings
            StartDeviceCommand = new RelayCommand(StartDevice);
            ShowDisplayCommand = new RelayCommand(ShowDisplay);
            StopDeviceCommand = new RelayCommand(StopDevice);
            StartRecordCommand = new RelayCommand(StartRecord);

            // The handler is attached before ReStart so no tick after starting goes unhandled.
            _scheduler = new EventScheduler(1, true);
            _scheduler.ElapsedEvent += OnElapsedEvent;
            _scheduler.ReStart();

            IsPlayAnimation = false;
        }

        private void OnElapsedEvent(object sender, EventArgs e)
        {

            // Text is chosen per engine in order: connected with a known uptime shows the uptime,
            // connecting and capture or open errors get fixed messages, and anything else,
            // including connected without uptime, reads Offline.
            foreach (var engine in CoreStatic.GetAllEngines())
            {
                var uptime = engine.Live.GetUptime();
                if (engine.Settings.CaptureStatus.Value == eCaptureStatus.Connected
                    && uptime.HasValue)
                {
                    // The escaped format prints days.hours:minutes:seconds, so an uptime of 1 day
                    // 2 h 3 min 4 s becomes "01.02:03:04".
                    engine.Settings.InfoStatus.Value = uptime.Value.ToString("dd\\.hh\\:mm\\:ss");
                }
                else if (engine.Settings.CaptureStatus.Value == eCaptureStatus.Connecting)
                {
                    engine.Settings.InfoStatus.Value = "Connecting...";
                }
                else if (engine.Settings.CaptureStatus.Value == eCaptureStatus.CaptureError || engine.Settings.CaptureStatus.Value == eCaptureStatus.OpenError)
                {
                    engine.Settings.InfoStatus.Value = "No connection";
                }
                else
                {
                    engine.Settings.InfoStatus.Value = "Offline";
                }
            }
        }

        private void OnSelectionChanged(object sender, SelectedProcessingEngEventArgs e)
        {
            // SelectedDevice's setter calls CoreStatic.SelectEngine, so the id check keeps an
            // engine already selected here from being passed back to the core.
            if (SelectedDevice == null || SelectedDevice.DeviceId != e.GetDeviceId())
            {
                SelectedDevice = e.SelectedProcessingEngine;
            }
        }

        private void OnEnginesAreReady(object sender, EnginesReadyArgs e)
        {
            IsPlayAnimation = false;
        }

        public ICommand ShowDisplayCommand { get; set; }
        public void ShowDisplay(object parameters)
        {
            // A non-string parameter becomes a null id through the as cast.
            var deviceId = parameters as string;

            try
            {
                var engine = CoreStatic.GetEngine(deviceId);
                // Unlike the recording flag, this flag is set without calling Save, and listeners
                // are told with a null sender.
                engine.Settings.IsShowActive.Value = true;
                ShowDisplayChanged?.Invoke(null, new DeviceEventArgs() { DeviceId = engine.DeviceId, ShowDevice = true });
            }
            catch (Exception e)
            {
                Exceptions.ErrorHandler.Handle(e, false);
            }
        }

        public ICommand StartDeviceCommand { get; set; }
        public void StartDevice(object parameters)
        {
            var deviceId = parameters as string;

            try
            {
                var engine = CoreStatic.GetEngine(deviceId);
                // Listeners hear of the change only when StartAsync returns true, whereas
                // StopDevice notifies regardless of the stop result.
                if (engine.Live.StartAsync())
                {
                    if (DeviceStatusChanged != null)
                    {
                        DeviceStatusChanged(this, new DeviceEventArgs() { DeviceId = deviceId });
                    }
                }
            }
            catch (Exception e)
            {
                Exceptions.ErrorHandler.Handle(e, false);
            }
        }

        public ICommand StopDeviceCommand { get; set; }
        public void StopDevice(object parameters)
        {
            var deviceId = parameters as string;

            try
            {
                var engine = CoreStatic.GetEngine(deviceId);
                engine.Live.StopAsync();

                if (DeviceStatusChanged != null)
                {
                    DeviceStatusChanged(this, new DeviceEventArgs() { DeviceId = deviceId });
                }
            }
            catch (Exception e)
            {
                Exceptions.ErrorHandler.Handle(e, false);
            }
        }

        public ICommand StartRecordCommand { get; set; }
        public void StartRecord(object parameters)
        {
            var deviceId = parameters as string;

            try
            {
                var engine = CoreStatic.GetEngine(deviceId);

                // The recording folder must be non-empty and exist on disk; otherwise the thrown
                // message goes to ErrorHandler, called here with true unlike the other handlers.
                if (engine.Settings.HistoryDbPath.Value == string.Empty ||
                    !System.IO.Directory.Exists(engine.Settings.HistoryDbPath.Value))
                {
                    throw new Exception("No valid recording folder is defined. Set folder under Settings > Detection > Recording Folder");
                }

                // Each call flips recording on or off and persists the new value immediately.
                engine.Settings.IsSaveActive.Value = !engine.Settings.IsSaveActive.Value;
                engine.Settings.IsSaveActive.Save();
            }
            catch (Exception e)
            {
                Exceptions.ErrorHandler.Handle(e, true);
            }
        }

        private void OnEngineCollectionChnaged(object sender, EngineCollectionChnagedArgs e)
        {
            // The list is refetched in full from CoreStatic and assigned through
            // DispatcherService.Invoke rather than on the thread that raised the event.
            DispatcherService.Invoke(() =>
            {
                Devices = CoreStatic.GetAllEngines();

            });
            
        }

        #region Databinding Properties


        public List<ProcessingEngine> Devices
        {
            get => _devices;
            set
            {
                _devices = value;
                NotifyPropertyChanged(nameof(Devices));
            }
        }

        public ProcessingEngine SelectedDevice
        {
            get => _selectedDevice;
            set
            {
                // The field is stored before the core is told, and a failure in SelectEngine is
                // handled without undoing the local selection.
                _selectedDevice = value;
                OnDeviceSelected(value);
                NotifyPropertyChanged(nameof(SelectedDevice));
                
            }
        }

        private void OnDeviceSelected(ProcessingEngine selectedDevice)
        {
            try
            {
                CoreStatic.SelectEngine(selectedDevice);
            }
            catch (Exception e)
            {
                Exceptions.ErrorHandler.Handle(e, false);
            }
        }

        /// <summary>
        /// Cleared in the constructor and again when the core reports that engines are ready.
        /// </summary>
        public bool IsPlayAnimation
        {
            get => _isPlayAnimation;
            set
            {
                _isPlayAnimation = value;
                NotifyPropertyChanged(nameof(IsPlayAnimation));
            }
        }

        public Visibility AddRemoveVisibility
        {
            get => _addRemoveVisibility;
            set
            {
                _addRemoveVisibility = value;
                NotifyPropertyChanged(nameof(AddRemoveVisibility));
            }
        }
        #endregion
    }
}
