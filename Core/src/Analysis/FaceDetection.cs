/*
 * Wraps a native face detector from Imaging.dll whose handle is created in the constructor and
 * freed by Dispose or through IDisposable. Detection takes two steps: IsThereAny asks the native
 * side how many faces lie within the given search rectangles, then GetResults allocates an array
 * of that size and has GetFaceRois fill it from the same handle. Detect combines both, searching
 * the whole image when no rectangles are given and returning null when nothing is found.
 */
using Core.Image;
using Lib.ImageProcessing;
using System;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;

namespace Core.Analysis
{
    class FaceDetection : IDisposable
    {
        [DllImport("Imaging.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr CreateFaceDetection();

        [DllImport("Imaging.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool DisposeFaceDetection(IntPtr analyzer);

        [DllImport("Imaging.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool IsThereAnyFace(IntPtr analyzer, IntPtr image, ref int count,
            [In] Rectangle[] searchRois, int roiCount);

        [DllImport("Imaging.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool GetFaceRois(IntPtr analyzer,
            [In, Out] Rectangle[] rois);

        IntPtr _instance = IntPtr.Zero;

        public FaceDetection()
        {
            _instance = CreateFaceDetection();
        }

        public bool Dispose()
        {
            return DisposeFaceDetection(_instance);
        }

        /// <summary>
        /// The explicit interface form lets using blocks release the native detector, while the
        /// public Dispose also returns the native result.
        /// </summary>
        void IDisposable.Dispose()
        {
            Dispose();
        }

        public int IsThereAny(CVImage image, Rectangle[] searchRois)
        {
            int count = 0;
            // The native bool return is ignored and only count is used; searchRois must not be
            // null, since Count() would throw.
            IsThereAnyFace(_instance, image.MatPtr, ref count, searchRois,searchRois.Count());
            return count;
        }

        public Rectangle[] GetResults(int count)
        {
            // The array must be sized to the count from the preceding IsThereAny call, because
            // GetFaceRois receives no length.
            Rectangle[] results = new Rectangle[count];
            GetFaceRois(_instance, results);
            return results;
        }

        public Rectangle[] Detect(CVImage image, Rectangle[] searchRois)
        {
            int count = 0;
            Rectangle[] results = null;

            if (searchRois == null)
            {
                Rectangle[] rois = new Rectangle[1];
                // Whole-frame rectangle, e.g. 0,0,640,480 for a 640x480 image.
                rois[0] = new Rectangle(0,0,image.Width,image.Height);
                count = IsThereAny(image, rois);
            }
            else
            {
                count = IsThereAny(image, searchRois);
            }


            // With zero faces, results stays null rather than becoming an empty array, so callers
            // must check for null.
            if (count>0)
            {
                results = GetResults(count);
            }



            return results;
        }
    }
}
