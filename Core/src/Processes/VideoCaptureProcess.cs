/*
 * Captures frames from a camera on its own worker, pushes them into the shared camera buffer, and
 * reconnects after failures. Process runs an outer loop that opens the camera and an inner loop
 * that reads frames. The inner loop ends only by throwing, and the exception type decides whether
 * the status becomes StoppedByUser or CaptureError. Every pass ends in the finally block, which
 * releases the camera before the next attempt. SetRemoteSettings must be called before Start,
 * because the connect and error messages read the device name from it.
 */
namespace Core.Processes
{
    using System;
    using System.Diagnostics;
    using System.Drawing;
    using System.Threading;
    using Connection;
    using Exceptions;
    using Lib.Buffers;
    using Lib.Processors;
    using Lib.Processes;
    using Logger;
    using Core.Image;
    using Core.Capture;
    using Core.Processes.Structures;

    public class VideoCaptureProcess : Lib.Processes.ProcessingBaseExt
    {
        public event EventHandler<CaptureErrorArgs> Status;
        /// <summary>
        /// Counts capture failures since Process started, and is copied into every frame.
        /// </summary>
        private long _disconnects;
        private VideoCapture _camera;
        private ItemBuffer _cameraBuffer;
        private double _fps;
        /// <summary>
        /// Smoothed frame interval in milliseconds, kept across reconnects; _fps is derived from
        /// it.
        /// </summary>
        private double _diff;
        private RemoteSettings _remoteSettings;
        private EngineSettings _settings;

        public string CameraString
        {
            get { return _cameraString; }
            set { _cameraString = value; }
        }

        private String _cameraString;

        private Stopwatch _timer = new Stopwatch();
        public VideoCaptureProcess(ItemBuffer cameraBuffer, EngineSettings engineSettings)
            : base(cameraBuffer, false)
        {
            this._settings = engineSettings;
            this._camera = new VideoCapture();
            this._camera.CameraErrorEvent += this.OnCameraError;
            this._name = "CAMERA";
            this._cameraBuffer = cameraBuffer;
        }

        public void SetRemoteSettings(RemoteSettings remoteSettings)
        {
            this._remoteSettings = remoteSettings;
        }

        /// <summary>
        /// Called when [camera error].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="CaptureErrorArgs"/> instance containing the event data.</param>
        private void OnCameraError(object sender, CaptureErrorArgs e)
        {
            this.UpdateStatus(eCaptureStatus.CaptureError, e.Exception);
        }

        protected override void OnCleanupOne()
        {
            // Marks the camera as not connected when the base process runs this cleanup hook.
            _settings.CaptureStatus.Value = eCaptureStatus.NotConnected;
        }

        private void UpdateStatus(eCaptureStatus status, Exception ex = null)
        {
            this._settings.CaptureStatus.Value = status;
            if (status == eCaptureStatus.CaptureError)
            {
                Logging.Log(_remoteSettings.DeviceName.Value + " Connection lost", eLogLevels.Warning, _settings.DeviceId.Value);
            }
            else if (status == eCaptureStatus.Connected)
            {
                Logging.Log(_remoteSettings.DeviceName.Value + " Connected", eLogLevels.Info, _settings.DeviceId.Value);
            }
        }

        protected override void Process()
        {
            // The failure count restarts whenever the worker starts.
            this._disconnects = 0;

            while (true)
            {
                try
                {
                    // Checked at the start of each attempt; a stop during a live connection
                    // instead throws UserStoppedException from the inner loop and reaches this
                    // check on the next pass.
                    if (this._stop)
                    {
                        break;
                    }

                    UpdateStatus(eCaptureStatus.Connecting);

                    if (this._camera.OpenCameraString(this._cameraString))
                    {
                        UpdateStatus(eCaptureStatus.Connected);
                        // The stopwatch and frame counter restart with each connection, so frame
                        // ids start at 0 after every reconnect.
                        _timer.Restart();
                        bool isGetImage = false;
                        long frameCounter = 0;
                        double lastElapsed = 0;

                        while (true)
                        {
                            // FPS is updated before any check, so it measures the time since the
                            // previous read.
                            this._fps = GetFps(ref lastElapsed);

                            if (this._stop)
                            {
                                throw new UserStoppedException();
                            }

                            if (!this._camera.CameraIsOpened())
                            {
                                throw new DisconnectedException();
                            }

                            CVImage image = this._camera.ReadCameraImage(ref isGetImage, _settings.Rotation.Value);

                            if (!isGetImage)
                            {
                                throw new BlankFrameException();
                            }

                            // When the buffer is full, the oldest frame is removed and disposed to
                            // make room.
                            if (this._cameraBuffer.IsFull)
                            {
                                this._cameraBuffer.GetFirst().Dispose();
                            }

                            // The kind is set to Unspecified, so the local time carries no
                            // time-zone marker.
                            DateTime dt = System.DateTime.SpecifyKind(System.DateTime.Now, DateTimeKind.Unspecified);

                            var item = new CaptureItem
                            {
                                Image = image,
                                ID = frameCounter++,
                                IsGrabOk = isGetImage,
                                CaptureDateTime = dt,
                                Fps = _fps,
                                Disconnects = _disconnects
                            };

                            this._cameraBuffer.AddToEnd(item, false);
                        }
                    }

                    // Reached only when opening fails, because the inner loop leaves only by an
                    // exception.
                    UpdateStatus(eCaptureStatus.OpenError);
                    Thread.Sleep(1000); // Trying to Reconnect with delay.
                }
                catch (Exception ex)
                {
                    // A user stop does not count as a disconnect; every other failure, including a
                    // blank frame, increments the counter.
                    if (ex is UserStoppedException)
                    {
                        this.UpdateStatus(eCaptureStatus.StoppedByUser, ex);
                    }
                    else
                    {
                        UpdateStatus(eCaptureStatus.CaptureError, ex);
                        this._disconnects++;
                    }
                }
                finally
                {
                    // Runs after every attempt, including the break on stop, so the camera is
                    // released each time and the status ends at NotConnected.
                    UpdateStatus(eCaptureStatus.NotConnected);
                    this._camera.ReleaseCamera();
                    Thread.Sleep(200);
                }
            }
        }

        /// <summary>
        /// Smooths the frame interval with a running average that gives the newest interval one
        /// tenth of the weight, and returns frames per second. For example, with _diff at 40 ms and
        /// a new interval of 50 ms, _diff becomes (50 + 360) / 10 = 41 ms and the result is 1000 /
        /// 41, about 24.4. While _diff is 0, the double division yields positive infinity instead
        /// of throwing.
        /// </summary>
        private double GetFps(ref double lastElapsed)
        {
            double elapsedMs = _timer.ElapsedMilliseconds - lastElapsed;
            this._diff = (elapsedMs + _diff * 9) / 10;
            lastElapsed = _timer.ElapsedMilliseconds;

            return 1 / (_diff / 1000);
        }
    }
}
