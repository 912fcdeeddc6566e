using System;
using System.Runtime.InteropServices;

namespace MainView.Wrapper
{
    public static class CameraWrapper
    {
        [DllImport("Imaging.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool SetCameraErrorCallback(IntPtr camera, ExceptionThrowedCallback fn);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void ExceptionThrowedCallback(string str);
        [DllImport("Imaging.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr CreateCamera();

        [DllImport("Imaging.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool DisposeCamera(IntPtr camera);

        [DllImport("Imaging.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern Boolean OpenCameraIndex(IntPtr camera, int index);

        [DllImport("Imaging.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool OpenCameraString(IntPtr camera, string cameraString);

        [DllImport("Imaging.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool CameraIsOpened(IntPtr camera);

        [DllImport("Imaging.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool ReadCameraImage(IntPtr camera, IntPtr imagePtr, ref Int32 width, ref Int32 height);

        [DllImport("Imaging.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool ReleaseCamera(IntPtr camera);
    }
}
