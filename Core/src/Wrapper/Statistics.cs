/*
 * Declares native geometry calls in Imaging.dll and computes an axis-aligned bounding rectangle of
 * integer points in managed code.
 */
using System.Drawing;
using System.Runtime.InteropServices;

namespace Core.Wrapper
{
    public static class Statistics
    {
        [DllImport("Imaging.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool PolygonTest([In] Point[] polyPoints, int polyCount, [In] System.Windows.Point[] containPoints, int containCount);

        [DllImport("Imaging.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool GetBoundingRect([In] Point[] polyPoints, int polyCount, [In, Out] Point topLeft, [In, Out] Size size);

        /// <summary>
        /// Returns null for fewer than three points. The points (2,5), (8,1) and (4,9) give a
        /// rectangle at (2,1) of size 6 by 8, since width and height are max minus min.
        /// </summary>
        public static Rectangle? GetBoundingRect(Point[] points)
        {
            if (points.Length < 3)
            {
                return null;
            }

            var minX = points[0].X;
            var minY = points[0].Y;
            var maxX = points[0].X;
            var maxY = points[0].Y;

            foreach (var pt in points)
            {
                if (pt.X < minX)
                {
                    minX = pt.X;
                }

                if (pt.X > maxX)
                {
                    maxX = pt.X;
                }

                if (pt.Y < minY)
                {
                    minY = pt.Y;
                }

                if (pt.Y > maxY)
                {
                    maxY = pt.Y;
                }                   
            }

            var point = new Point(minX, minY);
            var size = new Size(maxX - minX, maxY - minY);
            return new Rectangle(point, size);
        }
    }
}
