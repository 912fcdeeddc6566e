/*
 * Tests a polygon against rectangles by passing the polygon and the four corners of each rectangle
 * to the native PolygonTest in Imaging.dll. The list overload answers true for an empty list
 * without calling native code. Private helpers convert between System.Drawing integer points and
 * WPF double points.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Core.Wrapper;

namespace Core.Tools
{
    public static class PolygonTest
    { 
        public static bool IsIntersect(Point[] polygon, List<System.Windows.Rect> rectangles)
        {
            // An empty rectangle list counts as an intersection.
            if (rectangles.Count == 0)
            {
                return true;
            }

            var points = new List<System.Windows.Point>();
            foreach (var rectangle in rectangles)
            {
                // Each rectangle adds four corners in the order BottomLeft, BottomRight, TopLeft,
                // TopRight, so two rectangles give eight points.
                points.Add(rectangle.BottomLeft);
                points.Add(rectangle.BottomRight);
                points.Add(rectangle.TopLeft);
                points.Add(rectangle.TopRight);
            }

            // polygon.Count() through LINQ equals the array length.
            return Core.Wrapper.Statistics.PolygonTest(polygon, polygon.Count(), points.ToArray(), points.Count);
        }

        public static bool IsIntersect(Point[] polygon, System.Windows.Rect rectangle)
        {
            var points = new List<System.Windows.Point>();
            points.Add(rectangle.BottomLeft);
            points.Add(rectangle.BottomRight);
            points.Add(rectangle.TopLeft);
            points.Add(rectangle.TopRight);
            return Core.Wrapper.Statistics.PolygonTest(polygon, polygon.Count(), points.ToArray(), points.Count);
        }
        
        private static List<Point> RectToPoints(System.Windows.Rect rectangle)
        {
            return new List<System.Drawing.Point>()
            {
               WindowsPt2DrawingPt(rectangle.BottomLeft),
               WindowsPt2DrawingPt(rectangle.BottomRight),
               WindowsPt2DrawingPt(rectangle.TopLeft),
               WindowsPt2DrawingPt(rectangle.TopRight),
            };
        }

        private static System.Drawing.Point WindowsPt2DrawingPt(System.Windows.Point point)
        {
            // The casts truncate toward zero, so (3.7, -1.2) becomes (3, -1).
            return new System.Drawing.Point((int)(point.X), (int)(point.Y));
        }

        private static System.Windows.Point DrawingPt2WindowsPt(Point point)
        {
            return new System.Windows.Point(point.X, point.Y);
        }

        private static List<System.Windows.Point> ToWindowsPoints(Point[] points)
        {
            var list = new List<System.Windows.Point>();

            foreach (var item in points)
            {
                list.Add(DrawingPt2WindowsPt(item));
            }

            return list;
        }
    }
}
