/*
 * Calls the native ExtractAndScaleImage with the image, background, quad size and polygon points,
 * and wraps the native pointer it returns in a new CVImage.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using Core.Image;

namespace Core.Tools
{
    public static class RoiExtractor
    {
        [DllImport("Imaging.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern System.IntPtr ExtractAndScaleImage(System.IntPtr matPtr, System.IntPtr background, int quadSize, [In] Point[] points, int pointCount);

        public static Core.Image.CVImage ExtractImage(Core.Image.CVImage image, Core.Image.CVImage background, int quadSize, List<Point> points)
        {
            // Both images must be non-null, because MatPtr is read from each.
            return new Core.Image.CVImage(ExtractAndScaleImage(image.MatPtr, background.MatPtr, quadSize, points.ToArray(), points.Count));
        }
    }
}
