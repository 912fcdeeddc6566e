/*
 * Plays frames of a video file on a background processing loop, reading one frame by index per
 * pass and raising ImageIsReady with the frame and its index. Callers set position, direction and
 * mode through the public methods, which only change shared fields and signal _nextSourceItem; the
 * loop reads these values on its next pass. In single mode the loop waits for a signal before each
 * read, so one request yields one frame. In continuous mode it steps the index forwards or
 * backwards at the file's frame rate until a read fails.
 */
using Core.Capture;
using Core.Image;
using DataBase.Structures;
using Lib.Processes;
using Lib.StringConverters;
using Lib.SystemComponentModel;
using Logger;
using System;
using System.Diagnostics;
using System.Threading;

namespace MainView.Controls.Display.VideoPlayer
{
    public class VideoPlayerModel : ProcessingBaseExt
    {
        #region members
        public event EventHandler<ImageEventArgs>? ImageIsReady;
        /// <summary>
        /// It is +1 for forward play and -1 for reverse. RequestOneAsync leaves it unchanged, so
        /// the index still moves after a single frame.
        /// </summary>
        private int _step = 1;
        private VideoCapture _videoCapture;
        private long _currentIndex;
        private bool _isSingle;
        /// <summary>
        /// Delay per frame; for example, 25 fps gives (1/25)*1000 = 40 ms. It stays 0 until Init or
        /// GetDurationMs sets it.
        /// </summary>
        private int _msSecPerFrame;
        #endregion members
        #region properties
        #endregion properties
        /// <summary>
        /// The auto-reset event starts signaled, and Start launches the loop at once.
        /// </summary>
        public VideoPlayerModel() : base(false)
        {
            _nextSourceItem = new AutoResetEvent(true);
            _isSingle = false;
            _currentIndex = 0;
            _videoCapture = new VideoCapture();
            this.Start();
        }

        /// <summary>
        /// Opens the file, derives the frame delay from its frame rate and queues the frame at the
        /// given index for display.
        /// </summary>
        public void Init(string fileName, long index)
        {
            _currentIndex = index;
            _videoCapture.OpenCameraString(fileName);
            _msSecPerFrame = (int)((1d / _videoCapture.GetFps()) * 1000);
            RequestOneAsync(index);
        }

        public void StartGrabAsync(long startIndex = 0)
        {
            _currentIndex = startIndex;
            _step = 1;
            _isSingle = false;
            _nextSourceItem.Set();
        }
        
        public void StartReverseGrabAsync(long startIndex = 0)
        {
            _currentIndex = startIndex;
            _step = -1;
            _isSingle = false;
            _nextSourceItem.Set();
        }

        /// <summary>
        /// Only switches to single mode, so the loop finishes its current pass and then blocks
        /// until the next signal.
        /// </summary>
        public void StopGrabAsync()
        {
            _isSingle = true;
        }

        public long GetFrameCount()
        {
          return _videoCapture.GetFrameCount();
        }

        /// <summary>
        /// Frame count divided by fps, in milliseconds; for example, 250 frames at 25 fps gives
        /// 10000 ms. It also refreshes the frame delay.
        /// </summary>
        public double GetDurationMs()
        {
            var frameCount = _videoCapture.GetFrameCount();
            var fps = _videoCapture.GetFps();
            _msSecPerFrame = (int)((1d / fps) * 1000);
            return (frameCount / fps * 1000d);
        }

        public void RequestOneAsync(long index)
        {
            _isSingle = true;
            _currentIndex = index;
            _nextSourceItem.Set();
        }


        protected override void Process()
        {
            try
            {
                while (true)
                {
                    CVImage? image = null;
                    try
                    {
                        // Single mode blocks here, and the auto-reset event lets exactly one pass
                        // through for each Set.
                        if (_isSingle)
                        {
                            _nextSourceItem.WaitOne();
                        }

                        if (_stop)
                        {
                            break;
                        }
                        image = _videoCapture.ReadImageFromIndex(_currentIndex);

                        Thread.Sleep(_msSecPerFrame); // needed because imageprocessing is much faster

                        // A missing or empty frame, or having no subscriber, ends continuous play
                        // by falling back to single mode. The index advances only after a frame is
                        // delivered.
                        if (image != null && image.IsImageExists() && ImageIsReady != null)
                        {
                         
                            ImageIsReady.Invoke(this, new ImageEventArgs() { Image = image, Index = _currentIndex });
                            _currentIndex += _step;
                        }
                        else
                        {
                            _isSingle = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Read errors are logged and the loop goes on; it leaves only through the
                        // _stop check.
                        Logging.Log(ex, null, "Read frame error");
                    }
                }
              
            }
            catch (Exception ex)
            {
                Logging.Log(ex, null, "Release error");
            }
 
        }
 
    }
}
