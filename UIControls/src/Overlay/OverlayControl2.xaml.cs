/*
 * Shows a camera image with detection rectangles drawn over it. ImageGrid is sized to the bitmap's
 * pixel size, so rectangles given in image pixels line up with the image. The control subscribes
 * to whichever Rectangles collection is set and redraws all rectangles on visualHost after each
 * change, with a line width based on the grid width.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using DrawingRectangle = System.Drawing.Rectangle;

namespace UIControls.Overlay
{
    /// <summary>
    /// Shows a camera image with the bounding rectangles of its detections (image pixels) drawn on it
    /// </summary>
    public partial class OverlayControl2 : UserControl
    {
        public static readonly DependencyProperty ImageSourceProperty =
            DependencyProperty.Register(nameof(ImageSource), typeof(ImageSource), typeof(OverlayControl2),
                new PropertyMetadata(null, OnImageSourceChanged));

        /// <summary>
        /// Holds System.Drawing rectangles, which are turned into WPF Rect values when they are
        /// drawn.
        /// </summary>
        public static readonly DependencyProperty RectanglesProperty =
            DependencyProperty.Register(nameof(Rectangles), typeof(ObservableCollection<DrawingRectangle>), typeof(OverlayControl2),
                new PropertyMetadata(null, OnRectanglesChanged));

        public OverlayControl2()
        {
            InitializeComponent();
        }

        public ImageSource ImageSource
        {
            get => (ImageSource)GetValue(ImageSourceProperty);
            set => SetValue(ImageSourceProperty, value);
        }

        public ObservableCollection<DrawingRectangle> Rectangles
        {
            get => (ObservableCollection<DrawingRectangle>)GetValue(RectanglesProperty);
            set => SetValue(RectanglesProperty, value);
        }

        private static void OnImageSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            OverlayControl2 overlay = d as OverlayControl2;
            ImageSource source = e.NewValue as ImageSource;
            overlay.image.Source = source;
            // A source that is not a BitmapSource leaves the earlier grid size in place.
            if (source is BitmapSource bitmap)
            {
                overlay.ImageGrid.Width = bitmap.PixelWidth;
                overlay.ImageGrid.Height = bitmap.PixelHeight;
            }
        }

        private static void OnRectanglesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            OverlayControl2 overlay = d as OverlayControl2;
            if (e.OldValue is ObservableCollection<DrawingRectangle> oldRectangles)
            {
                // Without this, a replaced collection would keep redrawing this overlay.
                oldRectangles.CollectionChanged -= overlay.OnRectanglesCollectionChanged;
            }
            if (e.NewValue is ObservableCollection<DrawingRectangle> newRectangles)
            {
                newRectangles.CollectionChanged += overlay.OnRectanglesCollectionChanged;
            }
            // Draws the rectangles of the new collection, or clears the overlay when there are
            // none.
            overlay.DrawRectangles();
        }

        private void OnRectanglesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            DrawRectangles();
        }

        private void DrawRectangles()
        {
            // Clearing first means an emptied or null collection leaves no old rectangles behind.
            visualHost.Clear();
            if (Rectangles == null || Rectangles.Count == 0)
            {
                return;
            }
            List<Rect> rects = new List<Rect>();
            foreach (DrawingRectangle rectangle in Rectangles)
            {
                rects.Add(new Rect(rectangle.X, rectangle.Y, rectangle.Width, rectangle.Height));
            }
            // the line keeps a visible width when the image is scaled down
            int lineWidth = double.IsNaN(ImageGrid.Width) ? 2 : Math.Max(2, (int)(ImageGrid.Width / 300));
            visualHost.DrawRectangles(rects, lineWidth);
        }
    }
}
