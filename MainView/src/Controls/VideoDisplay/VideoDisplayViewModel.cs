/*
 * Connects one ProcessingEngine to a bindable display tile. RegisterEngine subscribes to the
 * engine's frame and capture-status events and marks the engine as shown. Each frame then updates
 * the image, frame rate, disconnect count, difference percentage and contour bounding boxes. Each
 * status change updates the connecting text, the play button visibility and the device name. Both
 * kinds of update run inside DispatcherService.Invoke. Commands start the engine, stop it or
 * toggle its recording. UnRegisterEngine, which Dispose also runs, removes the subscriptions and
 * clears the shown flag.
 */
using Core.Capture;
using Exceptions;
using Lib.Ip;
using Lib.SystemComponentModel;
using Lib.Command;
using Lib.ViewModel.Interfaces;
using Logger;
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using MainView.Helper;
using Core.Processes;
using System.Collections.Generic;
using System.Linq;
using Lib.SettingsTools;
using Core.Processes.Structures;
using System.Windows.Media;


namespace MainView.Controls.VideoDisplay
{
	public class VideoDisplayViewModel : InotifyBase, IDisplayViewModel, IDisposable
	{
		#region Properties
		private ProcessingEngine _processingEngine;
		private EngineSettings _settings;
		public bool _selected;
		private double _diff;
		private string _LabelText;
		private string _status;
		private double _fps;
		private double _disconnects;
		private string _name;
		private string _IdText;
		private BitmapImage _imageSource;
		private bool _isFullscreen;
        private bool _isConnecting;
		/// <summary>
		/// Starts as Collapsed, so the play button stays hidden until a status update reports
		/// NotConnected.
		/// </summary>
		public Visibility _playVisib = Visibility.Collapsed;
        private ObservableCollection<Rect> _selectedAreas = new ObservableCollection<Rect>();
        #endregion Properties
        /// <summary>
        /// Bounding boxes of the latest frame's contours, rebuilt on every frame by UpdateResults.
        /// </summary>
        public ObservableCollection<System.Drawing.Rectangle> Rectangles{ get; set; } = new ObservableCollection<System.Drawing.Rectangle>();

        public VideoDisplayViewModel(ProcessingEngine processingEngine)
        {
            RegisterEngine(processingEngine, true);
            SetCommands();
        }

        /// <summary>
        /// No engine is registered by this constructor; ContentId is then empty and Start does
        /// nothing until RegisterEngine is called.
        /// </summary>
        public VideoDisplayViewModel()
        {
            SetCommands();
		}

        private void SetCommands()
        {
			StartDeviceCommand = new RelayCommand(StartDevice);
			StopDeviceCommand = new RelayCommand(StopDevice);
			StartRecordCommand = new RelayCommand(StartRecord);
        }
        
		/// <summary>
		/// Reads the engine's DeviceId each time, so it follows whichever engine is registered;
		/// with none registered it is an empty string.
		/// </summary>
		public string ContentId
		{
			get
			{
				if (_processingEngine != null)
				{
					return _processingEngine.DeviceId;
				}

				return string.Empty;
			}
		}

		public ICommand StartRecordCommand { get; set; }

		public void StartRecord(object parameters)
		{
			try
			{
                // Toggles the engine's save flag; with no engine registered, the null access
                // throws and is only logged.
                _processingEngine.Settings.IsSaveActive.Value = !_processingEngine.Settings.IsSaveActive.Value;
			}
			catch (Exception e)
			{
				Logging.Log(e);
			}
		}

		/// <summary>
		/// starts the device process
		/// </summary>
		public ICommand StartDeviceCommand { get; set; }

		public void StartDevice(object parameters)
		{
			try
			{
				//change ui is also done by the real display viewmodels
				DispatcherService.Invoke(() =>
				{
                    // Acquisition starts only from NotConnected, so repeated presses while
                    // connecting or connected are ignored.
                    if (_processingEngine.Settings.CaptureStatus.Value == eCaptureStatus.NotConnected)
                    {
                        _processingEngine.Live.StartAsync();
                    }
				});
			}
			catch (Exception e)
			{
				Logging.Log(e);
			}
		}

		/// <summary>
		/// Stops the aquisition
		/// </summary>
		public ICommand StopDeviceCommand { get; set; }

		/// <summary>
		/// Stops without checking the status; with no engine registered, the null access throws and
		/// is only logged.
		/// </summary>
		public void StopDevice(object parameters)
		{
			try
			{
				_processingEngine.Live.StopAsync();
			}
			catch (Exception e)
			{
				Logging.Log(e);
			}
		}

        /// <summary>
        /// Disposing only detaches this tile from the engine; the engine itself is neither stopped
        /// nor disposed here.
        /// </summary>
        public void Dispose()
		{
			UnRegisterEngine();
		}

		/// <summary>
		/// Unlike StartDevice, this method does not check the capture status first.
		/// </summary>
		public void Start()
		{
			//when not yet registered to camera feed (did not set up yet)
			if (_processingEngine != null)
			{
				_processingEngine.Live.StartAsync();
			}
		}

		/// <summary>
		/// Handlers on an engine registered earlier are not detached here; UnRegisterEngine does
		/// that. Passing null clears the engine but leaves Settings unchanged.
		/// </summary>
		public void RegisterEngine(ProcessingEngine processingEngine, bool isShow = true)
		{
			_processingEngine = processingEngine;
            if (_processingEngine != null)
			{
                Settings = _processingEngine.Settings;
                _processingEngine.Live.ImageIsReady += OnImageIsReady;
                _processingEngine.Settings.CaptureStatus.ValueChangedEvent += OnCaptureStatusChanged;
                _processingEngine.Settings.IsShowActive.Value = isShow;
                // Applies the current status at once, so the tile does not wait for the next
                // status change event.
                UpdateStatus(_processingEngine.Settings.CaptureStatus.Value);
			}
		}

		public void UnRegisterEngine()
		{
            Settings = null;

			if (_processingEngine != null)
			{
                // Undoes each step of RegisterEngine except the initial status update.
                _processingEngine.Settings.IsShowActive.Value = false;
                _processingEngine.Live.ImageIsReady -= OnImageIsReady;
                _processingEngine.Settings.CaptureStatus.ValueChangedEvent -= OnCaptureStatusChanged;
            }
        }

		/// <summary>
		/// Raised by the engine's CaptureStatus setting; it passes the new value on to
		/// UpdateStatus.
		/// </summary>
		private void OnCaptureStatusChanged(object sender, SettingsChangedArgs<eCaptureStatus> e)
		{
            UpdateStatus(e.NewValue);
		}

		private void UpdateStatus(eCaptureStatus status)
		{
            try
            {
                DispatcherService.Invoke(() =>
                {
                    //set visibilty for text an image based on the procesing status

                    switch (status)
                    {
                        // Only Connecting shows text; any other status sets Status to null and
                        // IsConnecting to false.
                        case eCaptureStatus.Connecting:
                            IsConnecting = true;
                            Status = "CONNECTING...";
                            break;

                        default:
                            IsConnecting = false;
                            Status = null;
                            break;
                    }
                    // The play button is visible only in NotConnected, the same condition
                    // StartDevice checks.
                    if (status == eCaptureStatus.NotConnected)
                    {
                        PlayVisibility = Visibility.Visible;
                    }
                    else
                    {
                        PlayVisibility = Visibility.Collapsed;
                    }
                    // The device name is read again on every status change.
                    Name = _processingEngine.DeviceName;
                });
            }
            catch(Exception e)
            {
                ErrorHandler.Handle(e, false);
            }
		}

		/// <summary>
		/// updates image when image is ready
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnImageIsReady(object sender, CaptureItem e)
		{
            try
            {
                DispatcherService.Invoke(() =>
                {
                    ImageSource = e.ImageToDisplay;
                    // Any label text is cleared as soon as a frame arrives.
                    LabelText = "";
                    Fps = e.Fps;
                    Disconnects = e.Disconnects;
                    UpdateResults(e.Result);
                    // Without an analysis result, DiffPerc keeps its previous value, while
                    // Rectangles is still cleared by UpdateResults.
                    if (e.Result != null)
                    {
                        DiffPerc = e.Result.DifferenceInPerc;
                    }
                });
            }
            catch (Exception ex)
            {
                Logging.Log(ex);
            }
        }

        
        /// <summary>
        /// Null-conditional access means that a null result, null MetaInfo or null contour list all
        /// end with an empty Rectangles collection. For example, three contours where one yields no
        /// bounding box leave two rectangles.
        /// </summary>
        private void UpdateResults(Core.Analysis.AnalysisResult results)
		{
			List<Contour> contours = results?.MetaInfo?.Contours;
            Rectangles.Clear();
            if (contours != null)
			{
                foreach (Contour contour in contours)
                {
                    // GetBoundingRect returns a nullable rectangle, and contours without one are
                    // dropped.
                    var rect = Core.Wrapper.Statistics.GetBoundingRect(contour.ContourPoints.ToArray());
                    if (rect.HasValue) Rectangles.Add(rect.Value);
                }
            }
        }

        /// <summary>
        /// True once any frame image has been assigned; it reads ImageSource each time it is
        /// evaluated.
        /// </summary>
        public bool HasContent => ImageSource == null ? false : true;
		#region
		public EngineSettings Settings
        {
            get => _settings;
            set
            {
                _settings = value;
                NotifyPropertyChanged();
            }
        }

        public bool IsSelected
        {
            get => _selected;
            set
            {
                _selected = value;
                NotifyPropertyChanged();
            }
        }
        public Visibility PlayVisibility
        {
            get => _playVisib;
            set
            {
                _playVisib = value;                
                NotifyPropertyChanged();
            }
		}

        // difference percentage
        public double DiffPerc
        {
            get => _diff;
            set
            {
                _diff = value;
                NotifyPropertyChanged();
            }
        }

        public string LabelText
        {
            get => _LabelText;
            set
            {
                _LabelText = value;
                NotifyPropertyChanged();
            }
        }

        public string Status
		{
            get => _status;
            set
            {
                _status = value;
                NotifyPropertyChanged();
            }
        }


        public double Fps
        {
            get => _fps;
            set
            {
                _fps = value;
                NotifyPropertyChanged();
            }
        }

        public double Disconnects
        {
            get => _disconnects;
            set
            {
                _disconnects = value;
                NotifyPropertyChanged();
            }
        }

        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                NotifyPropertyChanged();
            }
        }

		public string IdText
        {
            get => _IdText;
            set
            {
                _IdText = value;
                NotifyPropertyChanged();
            }
        }

        public BitmapImage ImageSource
        {
            get { return _imageSource; }
            set
            {
				_imageSource = value;
				NotifyPropertyChanged();
            }
        }

		/// <summary>
		/// Unlike the other setters, this one raises a notification only when the value actually
		/// changes.
		/// </summary>
		public bool IsFullscreen
		{
			get => _isFullscreen;
			set
			{
				if (_isFullscreen != value)
				{
					_isFullscreen = value;
					NotifyPropertyChanged();
				}
			}
        }
        
        public bool IsConnecting
		{
			get { return _isConnecting; }
			set
			{
                _isConnecting = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Separate from Rectangles: these are WPF Rect values, and nothing in this class fills
        /// them.
        /// </summary>
        public ObservableCollection<Rect> SelectedAreas
        {
            get {  return _selectedAreas; }
            set
            {
                _selectedAreas = value;
                NotifyPropertyChanged();
		    }
		}
		#endregion //Properties
    }
}
