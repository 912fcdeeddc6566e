/*
 * Wraps a pointer to a native image together with its pixel size, and makes display bitmaps from
 * it. The native image is encoded on the first conversion and the encoded copy is reused by later
 * conversions; both native objects are released through Dispose or their own release methods. One
 * lock guards both pointers, so conversion and release on different threads do not interleave.
 */
using System;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Media.Imaging;

namespace Core.Image
{
    /// <summary>
    /// managed handle to a native image (cv::Mat of the Imaging library).
    /// </summary>
    public class CVImage : IDisposable
    {
        #region Native
        [DllImport("Imaging.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr ReadImageFile(string fileName);

        [DllImport("Imaging.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool GetMatInfo(IntPtr matPtr, ref int height, ref int width, ref int step, ref int channels);

        [DllImport("Imaging.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool ReleaseMat(IntPtr matPtr);

        [DllImport("Imaging.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr GetEncodedImageData(IntPtr encodedImagePtr, ref int length);
        #endregion

        /// <summary>
        /// Quality passed to the encoder for every display copy.
        /// </summary>
        private const int DisplayQuality = 90;

        /// <summary>
        /// Guards _matPtr and _encodedImg; Width and Height are set only in constructors and are
        /// not locked.
        /// </summary>
        private readonly object _locker = new object();
        private IntPtr _matPtr;
        private IntPtr _encodedImg;

        #region Constructors
        /// <summary>
        /// Takes over a native image whose size the caller knows (the pointer may be IntPtr.Zero).
        /// </summary>
        public CVImage(IntPtr matPtr, int height, int width, int step, int channels)
        {
            // step and channels are not kept; the size is taken as given without checking the
            // image.
            _matPtr = matPtr;
            Height = height;
            Width = width;
        }

        /// <summary>
        /// Takes over a native image; its size is read from it.
        /// </summary>
        public CVImage(IntPtr matPtr)
        {
            int height = 0;
            int width = 0;
            int step = 0;
            int channels = 0;

            _matPtr = matPtr;
            // When the native call fails, Width and Height stay 0, so IsImageExists returns false
            // while MatPtr may still be set.
            if (GetMatInfo(matPtr, ref height, ref width, ref step, ref channels))
            {
                Height = height;
                Width = width;
            }
        }

        /// <summary>
        /// Loads an image file (no image when it cannot be read).
        /// </summary>
        public CVImage(string imageFilePath)
            : this(ReadImageFile(imageFilePath))
        {
        }
        #endregion

        public IntPtr MatPtr
        {
            get
            {
                lock (_locker)
                {
                    return _matPtr;
                }
            }
        }

        public int Width { get; private set; }

        public int Height { get; private set; }

        public Size GetSize()
        {
            return new Size(Width, Height);
        }

        public bool IsImageExists()
        {
            lock (_locker)
            {
                // All three must hold; a released image has a zero pointer even though its size
                // stays.
                return _matPtr != IntPtr.Zero && Width > 0 && Height > 0;
            }
        }

        /// <summary>
        /// Frozen BitmapImage of the same pixel size (null when there is no image).
        /// The encoded copy is kept until DisposeEncodedImg or Dispose.
        /// </summary>
        public BitmapImage ConvertToBitmapImage()
        {
            byte[] data;

            lock (_locker)
            {
                if (_matPtr == IntPtr.Zero)
                {
                    return null;
                }

                // The encoded copy is made on the first call and reused by every later one until
                // DisposeEncodedImg.
                if (_encodedImg == IntPtr.Zero)
                {
                    bool succeeded = false;
                    _encodedImg = ImageEncoder.EncodeImage(_matPtr, DisplayQuality, ref succeeded);
                    if (!succeeded)
                    {
                        return null;
                    }
                }

                int length = 0;
                IntPtr bytes = GetEncodedImageData(_encodedImg, ref length);
                // The bytes are copied while still locked, so a release on another thread cannot
                // free them mid-copy; the bitmap is built outside the lock.
                data = new byte[length];
                Marshal.Copy(bytes, data, 0, length);
            }

            BitmapImage bitmapImage = new BitmapImage();
            bitmapImage.BeginInit();
            // OnLoad decodes the whole stream during EndInit, so the MemoryStream is not needed
            // afterwards.
            bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
            bitmapImage.StreamSource = new MemoryStream(data);
            bitmapImage.EndInit();
            // Freezing makes the bitmap read-only and usable from any thread, such as the UI
            // thread.
            bitmapImage.Freeze();
            return bitmapImage;
        }

        #region Dispose
        public void Dispose()
        {
            DisposeMatPtr();
            DisposeEncodedImg();
        }

        public void DisposeMatPtr()
        {
            lock (_locker)
            {
                // The zero check and reset make repeated calls, and Dispose after an explicit
                // release, harmless.
                if (_matPtr != IntPtr.Zero)
                {
                    ReleaseMat(_matPtr);
                    _matPtr = IntPtr.Zero;
                }
            }
        }

        public void DisposeEncodedImg()
        {
            lock (_locker)
            {
                if (_encodedImg != IntPtr.Zero)
                {
                    ImageEncoder.ReleaseEncodedImage(_encodedImg);
                    _encodedImg = IntPtr.Zero;
                }
            }
        }
        #endregion
    }
}
