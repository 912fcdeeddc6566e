/*
 * Declares native Imaging.dll entry points that encode an image matrix at a given quality into a
 * native buffer, decode such a buffer back, and release it. Encode and decode report success
 * through the ref Boolean.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace Core.Image
{
    public static class ImageEncoder
    {
        [DllImport("Imaging.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr EncodeImage(IntPtr matPtr, int quality, ref Boolean succseed);

        [DllImport("Imaging.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr DecodeImage(IntPtr encodedImagePtr, ref Boolean succseed);

        [DllImport("Imaging.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern Boolean ReleaseEncodedImage(IntPtr encodedImagePtr);
    }
}
