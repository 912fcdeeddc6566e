using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;

namespace UIControls.AreaSelector
{
    /// <summary>
    /// Shows an image; the user drags rectangles on it (left button) and removes one with the right button.
    /// SelectedAreas holds them in image pixels.
    /// </summary>
    public partial class AreaSelector : UserControl
    {
        /// <summary>
        /// The change callback shows the image and sizes the grid to the bitmap.
        /// </summary>
        public static readonly DependencyProperty ImageSourceProperty =
            DependencyProperty.Register(nameof(ImageSource), typeof(ImageSource), typeof(AreaSelector),
                new PropertyMetadata(null, OnImageSourceChanged));

        /// <summary>
        /// The collection can be replaced by a binding; the callback moves the change subscription
        /// to the new one.
        /// </summary>
        public static readonly DependencyProperty SelectedAreasProperty =
            DependencyProperty.Register(nameof(SelectedAreas), typeof(ObservableCollection<SelectedRect>), typeof(AreaSelector),
                new PropertyMetadata(null, OnSelectedAreasChanged));

        /// <summary>
        /// The drag anchor in canvas units; it is valid only while _isDragging is true, between
        /// left press and release.
        /// </summary>
        private Point _start;
        private bool _isDragging;

        public AreaSelector()
        {
            InitializeComponent();
        }

        public ImageSource ImageSource
        {
            get => (ImageSource)GetValue(ImageSourceProperty);
            set => SetValue(ImageSourceProperty, value);
        }

        public ObservableCollection<SelectedRect> SelectedAreas
        {
            get => (ObservableCollection<SelectedRect>)GetValue(SelectedAreasProperty);
            set => SetValue(SelectedAreasProperty, value);
        }

        private static void OnImageSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            AreaSelector selector = d as AreaSelector;
            ImageSource source = e.NewValue as ImageSource;
            selector.image.Source = source;
            if (source is BitmapSource bitmap)
            {
                // Sizing the grid to PixelWidth and PixelHeight gives one canvas unit per image
                // pixel, whatever the bitmap's DPI.
                selector.AreaGrid.Width = bitmap.PixelWidth;
                selector.AreaGrid.Height = bitmap.PixelHeight;
            }
            else
            {
                // A null or non-bitmap source shrinks the area to nothing, so no selection can be
                // drawn.
                selector.AreaGrid.Width = 0;
                selector.AreaGrid.Height = 0;
            }
        }

        private static void OnSelectedAreasChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            AreaSelector selector = d as AreaSelector;
            if (e.OldValue is ObservableCollection<SelectedRect> oldAreas)
            {
                // Without this, a replaced collection would keep redrawing this control when it
                // changes.
                oldAreas.CollectionChanged -= selector.OnAreasCollectionChanged;
            }
            if (e.NewValue is ObservableCollection<SelectedRect> newAreas)
            {
                newAreas.CollectionChanged += selector.OnAreasCollectionChanged;
            }
            // Redraws for the new collection, or leaves only the drag preview when it is null.
            selector.DrawAreas();
        }

        private void OnAreasCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            DrawAreas();
        }

        private void DrawAreas()
        {
            // Clear also removes dragRect, so it is added back first; the area rectangles added
            // after it are drawn above it.
            AreaCanvas.Children.Clear();
            AreaCanvas.Children.Add(dragRect);
            if (SelectedAreas == null)
            {
                return;
            }
            foreach (SelectedRect area in SelectedAreas)
            {
                // Tag links each drawn rectangle to its area, which lets the right-click handler
                // find what to remove.
                Rectangle rectangle = new Rectangle
                {
                    Width = area.Rectangle.Width,
                    Height = area.Rectangle.Height,
                    Stroke = Brushes.Cyan,
                    StrokeThickness = 2,
                    Fill = new SolidColorBrush(Color.FromArgb(0x33, 0x00, 0xFF, 0xFF)),
                    Tag = area
                };
                Canvas.SetLeft(rectangle, area.Rectangle.X);
                Canvas.SetTop(rectangle, area.Rectangle.Y);
                AreaCanvas.Children.Add(rectangle);
            }
        }

        private Point GetImagePoint(MouseEventArgs e)
        {
            // Clamps to the canvas and rounds to whole pixels: on a 100 x 200 canvas, the point
            // (-3.4, 120.6) becomes (0, 121).
            Point point = e.GetPosition(AreaCanvas);
            double x = Math.Max(0, Math.Min(AreaCanvas.ActualWidth, point.X));
            double y = Math.Max(0, Math.Min(AreaCanvas.ActualHeight, point.Y));
            return new Point(Math.Round(x), Math.Round(y));
        }

        private void AreaCanvas_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (ImageSource == null)
            {
                return;
            }
            _start = GetImagePoint(e);
            _isDragging = true;
            // Capture keeps move and release events coming when the pointer leaves the canvas
            // during a drag.
            AreaCanvas.CaptureMouse();
            SetDragRect(new Rect(_start, _start));
            dragRect.Visibility = Visibility.Visible;
        }

        private void AreaCanvas_MouseMove(object sender, MouseEventArgs e)
        {
            if (_isDragging)
            {
                // Rect built from two points spans them in any direction, so dragging up or left
                // also works.
                SetDragRect(new Rect(_start, GetImagePoint(e)));
            }
        }

        private void AreaCanvas_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!_isDragging)
            {
                return;
            }
            // The drag state and capture are reset before the size check, so a drag that is too
            // small still ends cleanly.
            _isDragging = false;
            AreaCanvas.ReleaseMouseCapture();
            dragRect.Visibility = Visibility.Collapsed;

            Rect rect = new Rect(_start, GetImagePoint(e));
            // A drag of under 2 pixels in either direction counts as a click and adds nothing.
            if (rect.Width < 2 || rect.Height < 2)
            {
                return;
            }
            // Adding to the collection redraws through CollectionChanged; with no collection
            // bound, the selection is dropped.
            SelectedAreas?.Add(new SelectedRect { Rectangle = rect });
        }

        private void AreaCanvas_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Rectangles drawn for areas carry their SelectedRect in Tag; removing it from the
            // collection triggers the redraw.
            if (e.OriginalSource is Rectangle rectangle && rectangle.Tag is SelectedRect area)
            {
                SelectedAreas.Remove(area);
            }
        }

        private void SetDragRect(Rect rect)
        {
            Canvas.SetLeft(dragRect, rect.X);
            Canvas.SetTop(dragRect, rect.Y);
            dragRect.Width = rect.Width;
            dragRect.Height = rect.Height;
        }
    }
}
