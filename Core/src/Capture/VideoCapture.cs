/*
 * Wraps one native camera handle and forwards its operations to VideoCaptureWrapper, always
 * passing that handle. The constructor creates the handle and registers an error callback, and
 * native errors return through ExceptionCallbackMethod as CameraErrorEvent. Frames are read either
 * in one step with ReadCameraImage or with Grab followed by Retrive, and each read packs the
 * returned pointer with its height, width, step and channel count into a CVImage.
 */
using Lib.ImageProcessing;
using MainView.Wrapper;
using System;

namespace Core.Capture
{
    public class VideoCapture
    {
        /// <summary>
        /// Native camera handle from CreateCamera; every wrapper call receives it, and the
        /// finalizer disposes it.
        /// </summary>
        private IntPtr _camera;

        /// <summary>
        /// Kept in a field so the delegate handed to the wrapper stays referenced as long as this
        /// object.
        /// </summary>
        VideoCaptureWrapper.ExceptionThrowedCallback CallMeBack;

        public string VideoSourcePath { get; private set; }

        public VideoCapture()
        {
            VideoSourcePath = "";
            CallMeBack = new VideoCaptureWrapper.ExceptionThrowedCallback(ExceptionCallbackMethod);
            _camera = VideoCaptureWrapper.CreateCamera();
            VideoCaptureWrapper.SetCameraErrorCallback(_camera,  CallMeBack);
        }

        /// <summary>
        /// ReleaseCamera does not dispose the handle; disposal happens here when the garbage
        /// collector finalizes the object.
        /// </summary>
        ~VideoCapture( )
        {
            VideoCaptureWrapper.DisposeCamera(_camera);
        }

        public event EventHandler<CaptureErrorArgs> CameraErrorEvent;

        public void ExceptionCallbackMethod(string errorMessage)
        {
            // Sender is null, and the message is wrapped in a new Exception so subscribers receive
            // CaptureErrorArgs.
            CameraErrorEvent?.Invoke(null, new CaptureErrorArgs(new Exception(errorMessage.ToString())));
        }

        public Boolean OpenCameraIndex(int index)
        {
            return VideoCaptureWrapper.OpenCameraIndex(_camera, index);
        }

        public Boolean OpenCameraString(string cameraString)
        {
            // The path is recorded before opening, so it stays set even if opening fails.
            VideoSourcePath = cameraString;
            return VideoCaptureWrapper.OpenCameraString(_camera, cameraString);
            
        }

        public Boolean CameraIsOpened()
        {

            return VideoCaptureWrapper.CameraIsOpened(_camera);
        }

        public Image.CVImage ReadCameraImage(ref bool IsOk, eRotateFlags rotation = eRotateFlags.ROTATE_NONE)
        {
            int height = 0;
            int width = 0;
            int step = 0;
            int chan = 0;
            IntPtr img = IntPtr.Zero;
            img = VideoCaptureWrapper.ReadCameraImage(_camera, ref height, ref width, ref step, ref chan, (int)rotation);

            // A zero pointer means no frame, but a CVImage is still built from it, so callers must
            // test IsOk before using the image.
            if (img == IntPtr.Zero)
            {
                IsOk = false;
            }
            else
            {
                IsOk = true;
            }

            return new Image.CVImage(img, height, width, step, chan);
        }

        public Image.CVImage ReadImageFromIndex(double index)
        {
            int height = 0;
            int width = 0;
            int step = 0;
            int chan = 0;
            IntPtr img = IntPtr.Zero;
            Image.CVImage imgReturn = null;
            // Unlike ReadCameraImage, a failed read returns null rather than an image around a
            // zero pointer.
            img = VideoCaptureWrapper.ReadImageFromIndex(_camera, ref height, ref width, ref step, ref chan, index);

            if (img != IntPtr.Zero)
            {
                imgReturn = new Image.CVImage(img, height, width, step, chan);
            }
            return imgReturn;
        }

        public Image.CVImage Retrive(ref bool IsOk, int flag)
        {
            int height = 0;
            int width = 0;
            int step = 0;
            int chan = 0;
            IntPtr img = IntPtr.Zero;
            // Same zero-pointer handling as ReadCameraImage; flag is passed to the wrapper
            // unchanged.
            img = VideoCaptureWrapper.Retrive(_camera, ref height, ref width, ref step, ref chan, flag);

            if (img == IntPtr.Zero)
            {
                IsOk = false;
            }
            else
            {
                IsOk = true;
            }

            return new Image.CVImage(img, height, width, step, chan);
        }

        public bool Grab()
        {
            return VideoCaptureWrapper.Grab(_camera);
        }

        public bool SetPosition(long frameIndex)
        {
            return VideoCaptureWrapper.SetPosition(_camera, frameIndex);
        }


        public double GetFps()
        {
            Int64 frameCount = 0;

            double fps = 0.0;
            try
            {
                // GetVideoInfos fills both frame count and fps; only fps is kept, and failures are
                // rethrown with the original as inner exception.
                VideoCaptureWrapper.GetVideoInfos(_camera, ref frameCount, ref fps);
            }
            catch( Exception e )
            {
                throw new Exception("Get fps error", e);
            }
            return fps;
        }

        public Int64 GetFrameCount()
        {
            Int64 frameCount = 0;

            double fps = 0.0;
            try
            {
                // Same call as GetFps, keeping the frame count instead.
                VideoCaptureWrapper.GetVideoInfos(_camera, ref frameCount, ref fps);

            }
            catch (Exception e)
            {
                throw new Exception("Get framecount error", e);
            }

            return frameCount;
        }
        public Boolean ReleaseCamera()
        {
            return VideoCaptureWrapper.ReleaseCamera(_camera);
        }

    }
}
