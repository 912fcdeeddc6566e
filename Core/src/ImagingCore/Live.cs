/*
 * Connects one camera's capture to a shared ProcessingCore. Start and stop requests are handed as
 * jobs to one QueueProcessor, and the connection, encoder, source and PTZ controllers get that
 * same processor. Frames, camera errors and detected differences from the core are re-raised as
 * Live's own events. CaptureStatus is the shared state: StartAsync and Start act only when it is
 * NotConnected, Start moves it to Connecting or back on failure, and the change to Connected
 * stamps the time that GetUptime counts from.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;

using Connection;
using Connection.PTZController;
using Connection.Video;
using Connection.VideoSource;

using Core.Capture;
using Core.Processes;
using Core.Processes.Structures;

using Lib.Processors;
using Lib.SettingsTools;

namespace Core.ImagingCore
{
    /// <summary>
    /// Class that enable starting and stoping stream, and get stream frames
    /// </summary>
    public class Live : Core.CoreInterface.Structures.InotifyBase
    {
        public Rectangle RoiRect {get;set;}
        public RemoteConnection RemoteConnection {get;set;}
        public RemoteSettings RemoteSettings {get;set;}
        public PTZController PtzControl { get; set; }
        public VideoEncoderController VideoControl { get; set; }
        public VideoSourceController VideoSourceControl { get; set; }

        /// <summary>
        /// Event that returns the captured images 
        /// </summary>
        public event EventHandler<CaptureItem> ImageIsReady;

        /// <summary>
        /// Event that notify that an error or exception was raised when a try to capture a frame
        /// </summary>
        public event EventHandler<CaptureErrorArgs> CameraExceptionThrowed;

        public event EventHandler<DetectionEventArgs> DifferenceDetectedEvent;
        QueueProcessor _processor;
        ProcessingCore _processingCore;

        /// <summary>
        /// Live object construction 
        /// </summary>
        public Live(ProcessingCore processingCore, EngineSettings engineSettings)
        {
            // RemoteSettings uses the same storage as the engine settings, and it is handed to the
            // core before the connection and controllers that also take it are built.
            ISettingsDbStorage db = engineSettings.GetStorage();
            RemoteSettings = new RemoteSettings(db);
            _engineSettings = engineSettings;
            // This keeps _startTime in step with every CaptureStatus change, wherever the change
            // is made.
            _engineSettings.CaptureStatus.ValueChangedEvent += OnCaptureStatusChanged;

            _processingCore = processingCore;
            _processor = new QueueProcessor(3, false);
            _processingCore.IsReadyToDisplay += OnReadyToDisplay;
            _processingCore.CameraExceptionThrowed += OnCameraExceptionThrowed;
            _processingCore.DifferenceDetectedEvent += OnDifferenceDetected;
            _processingCore.SetRemoteSettings(RemoteSettings);
            RemoteConnection = new RemoteConnection(RemoteSettings,_processor);
            VideoControl = new VideoEncoderController(RemoteConnection, RemoteSettings,_processor);
            VideoSourceControl = new VideoSourceController(RemoteConnection, RemoteSettings,_processor );
            PtzControl = new PTZController(RemoteConnection, RemoteSettings,_processor);
        }

        ~Live()
        {
            _processingCore.CameraExceptionThrowed -= OnCameraExceptionThrowed;
            _processingCore.DifferenceDetectedEvent -= OnDifferenceDetected;
        }

        /// <summary>
        /// Starts cpturing
        /// </summary>
        /// <returns>False if capturing is already started</returns>
        public bool StartAsync()
        {
            // Rejecting here stops a second start from being queued while a connection is in
            // progress or up; Start checks the status again when its job runs.
            if (_engineSettings.CaptureStatus.Value != Processes.Structures.eCaptureStatus.NotConnected)
                return false;

            _processor.AddJob<bool>(
                new JobItem<bool>(Start, true), false);
            return true;
        }

        /// <summary>
        /// Restart caprute process
        /// </summary>
        public void RestartAsync()
        {
            // Stop is queued before Start. Start does nothing unless the status is NotConnected,
            // so the reconnect only happens if stopping has brought the status back to
            // NotConnected by the time Start runs.
            _processor.AddJob<bool>(
                new JobItem<bool>(Stop, true), false);

            _processor.AddJob<bool>(
                new JobItem<bool>(Start, true), false);
        }

        private bool Start(bool param)
        {
            try
            {
                if (_engineSettings.CaptureStatus.Value == Processes.Structures.eCaptureStatus.NotConnected)
                {
                    // Setting Connecting before the address lookup makes any other Start that runs
                    // meanwhile skip, and makes StartAsync reject new requests.
                    _engineSettings.CaptureStatus.Value = Processes.Structures.eCaptureStatus.Connecting;
                    string fullAdress = RemoteConnection.LoadRtsp();
                    _processingCore.Start(fullAdress);
                }
            }
            catch (Exception ex)
            {
                // Rolling back to NotConnected lets a later StartAsync be accepted again after a
                // failed connect.
                _engineSettings.CaptureStatus.Value = Processes.Structures.eCaptureStatus.NotConnected;
                Exceptions.ErrorHandler.Handle(ex, true);
            }
            // Returns true in every case, including when nothing was started.
            return true;
        }

        DateTime? _startTime;
        public TimeSpan? GetUptime()
        {
            // Uptime exists only while connected. _startTime is set when the status becomes
            // Connected and cleared on any other status or by Stop; a connection made 90 seconds
            // ago gives 00:01:30.
            if (!_startTime.HasValue)
                return null;
            if (_engineSettings.CaptureStatus.Value != Processes.Structures.eCaptureStatus.Connected)
                return null;

            return DateTime.Now - _startTime;
        }

        /// <summary>
        /// Stops capturing
        /// </summary>
        public void StopAsync()
        {
            _processor.AddJob<bool>(
                new JobItem<bool>(Stop, true), false);
        }

        /// <summary>
        /// The bool parameter gives Stop the signature used with JobItem&lt;bool&gt;, so it can be
        /// queued as well as called directly.
        /// </summary>
        public bool Stop(bool param=false)
        {
            // Clearing _startTime here makes GetUptime return null at once, before any status
            // change arrives.
            _startTime = null;
            _processingCore.StopCapture();
            return true;
        }

        void OnDifferenceDetected(object sender, DetectionEventArgs e)
        {
            if (DifferenceDetectedEvent != null)
                DifferenceDetectedEvent(sender, e);
        }

        void OnReadyToDisplay(object sender, CaptureItem e)
        {
            if (ImageIsReady != null)
                ImageIsReady(sender, e);
        }

        void OnCameraExceptionThrowed(object sender, CaptureErrorArgs e)
        {
            // Unlike the other forwarders, this one re-raises with Live as the sender instead of
            // the core's sender.
            if (CameraExceptionThrowed != null)
                CameraExceptionThrowed(this, e);
        }

        public double DifferenceInPerc => _processingCore.CurrentDiffPerc;

        public QueueProcessor GetThread() =>
        _processor;

        private EngineSettings _engineSettings;

        /// <summary>
        /// Any status other than Connected clears the start time, so a reconnect restarts the
        /// uptime count from zero.
        /// </summary>
        private void OnCaptureStatusChanged(object sender, SettingsChangedArgs<Processes.Structures.eCaptureStatus> captureStatus) =>
            _startTime = (captureStatus.NewValue == Processes.Structures.eCaptureStatus.Connected) ? DateTime.Now : null;
    }
}
