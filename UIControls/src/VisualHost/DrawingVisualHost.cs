/*
 * Hosts vector drawings as WPF visual children of a plain FrameworkElement. Each Draw method
 * records one or more shapes into a new DrawingVisual and appends it to _children.
 * VisualChildrenCount and GetVisualChild expose those visuals to WPF for rendering and hit
 * testing. Drawings build up across calls, in call order (later ones paint on top), until Clear
 * removes them all. The colours are fixed per method, except in DrawCircle, which takes a brush.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace UIControls.VisualHost
{
    public class DrawingVisualHost : FrameworkElement
    {
        public DrawingVisualHost()
            : base()
        {
            // Creating the collection with this element as parent is what links each added visual
            // into this element's visual tree.
            _children=new VisualCollection(this);
        }
        public void DrawLine(Point point0, Point point1,int width)
        {
            DrawingVisual visual= new DrawingVisual();
            // The context is only valid between RenderOpen and Close. The field is reused by each
            // call and never kept open past the method's end.
            _drawingContext = visual.RenderOpen();
            Pen myPen = new Pen(System.Windows.Media.Brushes.Aquamarine, width);
            _drawingContext.DrawLine(myPen, point0, point1);
            _drawingContext.Close();
            _children.Add(visual);
        }
        public void DrawRectangle(System.Windows.Rect rect,int lineWidth,bool isFilled=false)
        {
            DrawingVisual visual = new DrawingVisual();
            _drawingContext = visual.RenderOpen();
            Pen myPen = new Pen(System.Windows.Media.Brushes.Cyan, lineWidth);
            System.Windows.Media.Brush filled = isFilled?System.Windows.Media.Brushes.Cyan:null;
            _drawingContext.DrawRectangle(filled, myPen, rect);
            _drawingContext.Close();
            _children.Add(visual);
        }
        public void DrawCircle(Point center, double radius, double thickness, SolidColorBrush brush, bool isFilled = false)
        {
            DrawingVisual visual = new DrawingVisual();
            _drawingContext = visual.RenderOpen();
            Pen myPen = new Pen(brush, thickness);
            System.Windows.Media.Brush filled = isFilled ? brush : null;
            _drawingContext.DrawEllipse(filled, myPen, center, radius, radius);
            _drawingContext.Close();
            _children.Add(visual);
        }
        /// <summary>
        /// The whole list goes into one DrawingVisual, so the batch adds a single child rather than
        /// one child per rectangle. An empty list adds an empty visual.
        /// </summary>
        public void DrawRectangles(List<System.Windows.Rect> rects, int lineWidth)
        {
            DrawingVisual visual = new DrawingVisual();
            _drawingContext = visual.RenderOpen();
            Pen myPen = new Pen(System.Windows.Media.Brushes.Cyan, lineWidth);
            foreach(System.Windows.Rect rect in rects)
            {
                _drawingContext.DrawRectangle(null,myPen, rect);
            }
            _drawingContext.Close();
            _children.Add(visual);
        }
        public void DrawLines(List<Tuple<Point, Point>> lines,double width)
        {
            DrawingVisual visual = new DrawingVisual();
            _drawingContext = visual.RenderOpen();

            var brush = System.Windows.Media.Brushes.White;
            Pen myPen = new Pen(brush, width);
            // Each tuple becomes its own open figure of two points. The fill brush has no visible
            // effect, since such a figure has no area; only the pen stroke shows.
            StreamGeometry streamGeometry = new StreamGeometry();
            using (StreamGeometryContext context = streamGeometry.Open())
            {
                foreach (var line in lines)
                {
                    context.BeginFigure(line.Item1, true, false);
                    context.LineTo(line.Item2, true, false);
                }
            }
            // Freezing makes the geometry read-only, which lets WPF render it without tracking
            // changes.
            streamGeometry.Freeze();
            _drawingContext.DrawGeometry(brush, myPen, streamGeometry);
            _drawingContext.Close();
            _children.Add(visual);
        }
        /// <summary>
        /// Every polygon is drawn as separate single-edge figures. Starting from the last point
        /// makes the first edge join last to first, which closes the ring. For points [A, B, C] the
        /// edges are C→A, A→B and B→C. Empty point lists are skipped.
        /// </summary>
        public void DrawPolygons(List<List<Point>> polygons,int width)
        {
            DrawingVisual visual = new DrawingVisual();
            _drawingContext = visual.RenderOpen();
            var brush = System.Windows.Media.Brushes.Cyan;
            Pen myPen = new Pen(brush, width);
            StreamGeometry streamGeometry = new StreamGeometry();
            using (StreamGeometryContext context = streamGeometry.Open())
            {
                foreach(List<Point> points in polygons)
                {
                    if (points.Count > 0)
                    {
                        Point tmp = points.Last();
                        foreach (Point point in points)
                        {
                            context.BeginFigure(tmp, true, false);
                            context.LineTo(point, true,true);
                            tmp = point;
                        }
                    }
                }
            }
            streamGeometry.Freeze();
            _drawingContext.DrawGeometry(brush, myPen, streamGeometry);
            _drawingContext.Close();
            _children.Add(visual);
        }
        protected override int VisualChildrenCount
        {
            get { return _children.Count; }
        }
        protected override Visual GetVisualChild(int index)
        {
            // Any index outside the child range throws ArgumentOutOfRangeException.
            if (index < 0 || index >= _children.Count)
            {
                throw new ArgumentOutOfRangeException();
            }
            return _children[index];
        }
        public void Clear()
        {
            _children.Clear();
        }

        private VisualCollection _children;
        private DrawingContext _drawingContext;
    }
}
