/*
 * P/Invoke bindings to the native Imaging.dll, all using the cdecl calling convention.
 * CreateImaging returns a handle that every other call takes as its first argument, and
 * DisposeImaging releases it. Callbacks for finished images, sub-images and error text are
 * registered on that handle as delegates. Image getters return a native pointer, with width,
 * height and call count passed by reference so the native side can fill them in.
 */
using System;
using System.Runtime.InteropServices;

namespace MainView.Helper
{
    public static class ImagingWrapper
    {
        /// <summary>
        /// The native code keeps only a function pointer, so callers must hold a reference to the
        /// delegate for as long as it is registered; otherwise the garbage collector may collect it
        /// while native code still calls it.
        /// </summary>
        [DllImport("Imaging.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool SetCallBackMain(IntPtr imagingPtr, ImageIsReadyCallback fn); 
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void ImageIsReadyCallback(Int64 i);

        [DllImport("Imaging.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool SetCallBackSub(IntPtr imagingPtr, SubImageIsReadyCallback fn);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void SubImageIsReadyCallback(Int32 position, Int64 id);

        [DllImport("Imaging.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool SetCallBackError(IntPtr imagingPtr, ExceptionThrowedCallback fn);
        /// <summary>
        /// The string argument is marshalled from native text using the default string marshalling.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void ExceptionThrowedCallback(string str);
        [DllImport("Imaging.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr CreateImaging();

        [DllImport("Imaging.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool StartVideoCapture(IntPtr imagingPtr);

        [DllImport("Imaging.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool StopVideoCapture(IntPtr imagingPtr);

        [DllImport("Imaging.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr GetImage(IntPtr ptr, ref int width, ref int height);

        [DllImport("Imaging.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr GetBackgroundItem(IntPtr ptr, Int64 position, ref int width, ref int height, ref Int64 callCount);

        [DllImport("Imaging.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool DisposeImaging(IntPtr imagingPtr);
        /// <summary>
        /// Max and used are passed by reference so the native side can report the buffer capacity
        /// and how much of it is in use.
        /// </summary>
        [DllImport("Imaging.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool GetBufferSize(IntPtr imagingPtr, ref int max, ref int used);
    }
}
