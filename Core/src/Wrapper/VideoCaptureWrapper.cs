/*
 * Declares the native entry points of Imaging.dll for frame capture, all using the Cdecl
 * convention. CreateCamera returns an opaque handle, and every other function takes that handle as
 * its first argument: to open a source by index or by string, check that it is open, read frames,
 * seek, query frame count and fps, and release or dispose it. Functions marked MarshalAs I1 return
 * a one-byte native bool rather than the four-byte default.
 */
using System;
using System.Runtime.InteropServices;

namespace MainView.Wrapper
{
    public static class VideoCaptureWrapper
    {
        [DllImport("Imaging.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool SetCameraErrorCallback(IntPtr camera, ExceptionThrowedCallback fn);
        /// <summary>
        /// The native side keeps a function pointer built from the delegate passed to
        /// SetCameraErrorCallback. The caller must keep that delegate referenced for as long as the
        /// camera may call it, because the garbage collector does not track the native copy.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void ExceptionThrowedCallback(string str);
        [DllImport("Imaging.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr CreateCamera();

        [DllImport("Imaging.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool DisposeCamera(IntPtr camera);

        [DllImport("Imaging.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern Boolean OpenCameraIndex(IntPtr camera, int index);

        [DllImport("Imaging.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool OpenCameraString(IntPtr camera, string cameraString);

        [DllImport("Imaging.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool CameraIsOpened(IntPtr camera);

        /// <summary>
        /// Each image function returns a native pointer and takes height, width, step and channels
        /// as ref arguments, so callers pass writable variables and read them after the call.
        /// </summary>
        [DllImport("Imaging.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr ReadCameraImage(IntPtr camera, ref Int32 height, ref Int32 width, ref Int32 step, ref Int32 channels, Int32 rotation);

        [DllImport("Imaging.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr ReadImageFromIndex(IntPtr camera, ref Int32 height, ref Int32 width, ref Int32 step, ref Int32 channels, double index);

        [DllImport("Imaging.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr Retrive(IntPtr camera, ref Int32 height, ref Int32 width, ref Int32 step, ref Int32 channels, Int32 flag);

        [DllImport("Imaging.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool Grab(IntPtr camera);

        [DllImport("Imaging.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool SetPosition(IntPtr camera, Int64 frameIndex);

        [DllImport("Imaging.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool GetVideoInfos(IntPtr camera, ref Int64 frameCount, ref double fps);

        [DllImport("Imaging.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool ReleaseCamera(IntPtr camera);
    }
}
