/*
 * Declares the Imaging.dll entry points for writing video. A writer handle comes either from
 * CreateVideoWriter, to be opened later with OpenVideoWriter, or from CreateVideoWriterWithParams,
 * which takes the same file, codec, fps, size and colour arguments. WriteFrame takes that handle
 * plus a native image pointer. Bool arguments and results are marshaled as one byte.
 */
using System;
using System.Runtime.InteropServices;

namespace Core.Wrapper
{
    public static class VideoWriterWrapper
    {
        /// <summary>
        /// A delegate handed to native code follows the same keep-alive rule: hold a reference to
        /// it for as long as the writer can report errors.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void ExceptionThrowedCallback(string str);

        [DllImport("Imaging.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr CreateVideoWriter();

        [DllImport("Imaging.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr CreateVideoWriterWithParams(string fileName, int fourcc, double fps, int width, int height, [MarshalAs(UnmanagedType.I1)] bool isColor);

        [DllImport("Imaging.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool SetVideoWriterErrorCallback(IntPtr videoWriter, ExceptionThrowedCallback fn);

        [DllImport("Imaging.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool DisposeVideoWriter(IntPtr videoWriter);

        [DllImport("Imaging.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool OpenVideoWriter(IntPtr videoWriter, string fileName, int fourcc, double fps, int width, int height, [MarshalAs(UnmanagedType.I1)] bool isColor);

        [DllImport("Imaging.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool IsOpenVideoWriter(IntPtr videoWriter);

        [DllImport("Imaging.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool WriteFrame(IntPtr videoWriter, IntPtr matPtr);

        [DllImport("Imaging.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool ReleaseVideoWriter(IntPtr videoWriter);

        /// <summary>
        /// With the default ANSI charset, each C# char is marshaled as a single byte, so the four
        /// arguments reach the native side as four one-byte codec characters.
        /// </summary>
        [DllImport("Imaging.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int Fourcc(IntPtr videoWriter, char c1, char c2, char c3, char c4);
    }
}
