using Core.Capture;
using Core.Image;
using Core.Wrapper;

namespace Core.VideoWriter
{
    /// <summary>
    /// managed VideoWriter-Class (calls unmanaged method from c++)
    /// </summary>
    public class VideoWriter
    {
        private System.IntPtr _videoWriter;
        /// <summary>
        /// Kept in a field so the delegate stays alive while native code holds the callback.
        /// </summary>
        private VideoWriterWrapper.ExceptionThrowedCallback CallMeBack;

        /// <summary>
        /// Default constructor.
        /// </summary>
        public VideoWriter()
        {
            CallMeBack = ExceptionCallbackMethod;
            _videoWriter = VideoWriterWrapper.CreateVideoWriter();
            VideoWriterWrapper.SetVideoWriterErrorCallback(_videoWriter, CallMeBack);
        }

        /// <summary>
        /// Overloaded constructor.
        /// </summary>
        public VideoWriter(string fileName, int fourcc, double fps, int width, int height, bool isColor)
        {
            CallMeBack = ExceptionCallbackMethod;
            _videoWriter = VideoWriterWrapper.CreateVideoWriterWithParams(fileName, fourcc, fps, width, height, isColor);
            VideoWriterWrapper.SetVideoWriterErrorCallback(_videoWriter, CallMeBack);
        }

        ~VideoWriter()
        {
            // The handle is cleared only if native disposal succeeds.
            if (VideoWriterWrapper.DisposeVideoWriter(_videoWriter))
                _videoWriter = System.IntPtr.Zero;
        }

        /// <summary>
        /// open method.
        /// </summary>
        public bool OpenVideoWriter(string fileName, int fourcc, double fps, int width, int height, bool isColor)
        {
            return VideoWriterWrapper.OpenVideoWriter(_videoWriter, fileName, fourcc, fps, width, height, isColor);
        }

        /// <summary>
        /// IsOpen-method.
        /// </summary>
        public bool IsOpenVideoWriter()
        {
            return VideoWriterWrapper.IsOpenVideoWriter(_videoWriter);
        }

        /// <summary>
        /// method to write a frame.
        /// </summary>
        public bool WriteFrame(CVImage image)
        {
            return VideoWriterWrapper.WriteFrame(_videoWriter, image.MatPtr);
        }

        /// <summary>
        /// method to dispose the videowriter.
        /// </summary>
        public bool DisposeVideoWriter()
        {
            var result = VideoWriterWrapper.DisposeVideoWriter(_videoWriter);

            // Zeroed so later calls do not pass a freed handle.
            if (result)
                _videoWriter = System.IntPtr.Zero;

            return result;
        }
  
        /// <summary>
        /// method to release the allocated memory / stream.
        /// </summary>
        public bool ReleaseVideoWriter()
        {
            // Closes the stream but keeps the native object; VideoSaveProcess opens the same
            // instance again afterwards.
            return VideoWriterWrapper.ReleaseVideoWriter(_videoWriter);
        }

        /// <summary>
        /// method to obtain a fourcc code.
        /// </summary>
        public int Fourcc(char c1, char c2, char c3, char c4)
        {
            // The code comes from the native instance, so the writer must already exist.
            return VideoWriterWrapper.Fourcc(_videoWriter, c1, c2, c3, c4);
        }

        #region Events
        /// <summary>
        /// VideoWriter Error event.
        /// </summary>
        public event System.EventHandler<VideoWriterErrorArgs> VideoWriterErrorEvent;

        /// <summary>
        /// method to invoke the VideoWriter Error Event.
        /// </summary>
        public void ExceptionCallbackMethod(string message)
        {
            // Raised with a null sender, and dropped when there is no subscriber.
            if (VideoWriterErrorEvent != null)
            {
                VideoWriterErrorEvent(null, new VideoWriterErrorArgs(message.ToString()));
            }
        }
        #endregion
    }
}
