/*
 * Draws a ring-shaped percentage slider whose arc and text follow a `Value` from 0 to 100. Setting
 * `Value` calls `DrawControl`, which sizes the arc from the grid's current width. Clicks,
 * left-button drags and wheel turns each turn the pointer into a new `Value`. A size change
 * redraws the arc, because the arc geometry depends on the rendered size.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace UIControls.Sliders
{
    /// <summary>
    /// Interaction logic for CircularSlider.xaml
    /// </summary>
    public partial class CircularSlider : UserControl
    {
        public static readonly DependencyProperty LabelProperty =
            DependencyProperty.Register(nameof(Label), typeof(string), typeof(CircularSlider),
                new PropertyMetadata("", new PropertyChangedCallback(TextChanged)));
        public static readonly DependencyProperty PercentProperty =
            DependencyProperty.Register(nameof(Value), typeof(double), typeof(CircularSlider),
                new PropertyMetadata(20.0, new PropertyChangedCallback(ValueChanged)));
        public CircularSlider()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Copies the new text into `textLabel`, so `Label` and the shown text stay in step.
        /// </summary>
        private static void TextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as CircularSlider).textLabel.Content = e.NewValue?.ToString();
        }
        public string Label
        {
            get { return (string)GetValue(LabelProperty); }
            set { SetValue(LabelProperty, value); }
        }
        public double Value
        {
            get { return (double)GetValue(PercentProperty); }
            set { SetValue(PercentProperty, value); }
        }
        private static void ValueChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e) => (sender as CircularSlider).DrawControl((double)e.NewValue);
        /// <summary>
        /// Before layout `ActualWidth` is 0, so the radius is not positive and nothing is drawn;
        /// the `SizeChanged` handler draws the arc once a size exists.
        /// </summary>
        private void DrawControl(double value)
        {
            double radius = (CircleGrid.ActualWidth - InnerEllipse.StrokeThickness) / 2;

            if (radius > 0)
            {
                double percent = value > 100 ? 100 : value;
                // Maps 0 to 100 percent onto 0 to 360 degrees, for example 25 becomes 90.
                double angle = percent * 360 / 100.0;
                Point origin = new Point(CircleGrid.ActualWidth / 2.0, CircleGrid.ActualHeight / 2.0);
                // The rotation stops at 359 degrees because an arc whose end equals its start
                // would draw nothing.
                RotateTransform rotateTransform = new RotateTransform(angle >= 360.0 ? 359.0 : angle, origin.X, origin.Y);

                System.Windows.Media.Matrix matrix = rotateTransform.Value;

                // The start is the rightmost point on the stroke's centre line. For a width of 100
                // and a stroke of 10 that is (95, 50), and the radius is 45.
                Point startPoint = new Point(CircleGrid.ActualWidth - InnerEllipse.StrokeThickness / 2.0, CircleGrid.ActualHeight / 2.0);

                // With the y axis pointing down, the rotation runs clockwise. For 90 degrees, (95,
                // 50) goes to (50, 95), which is the bottom of the ring.
                Point endPoint = Point.Multiply(startPoint, matrix);

                label1.Content = $"{percent.ToString("#.0")} %";
                segmentPathInner.StrokeThickness = InnerEllipse.StrokeThickness;
                pathFigure.StartPoint = startPoint;
                // The arc needs the large-arc flag once it spans more than 180 degrees.
                arcSegment.IsLargeArc = percent > 50;
                arcSegment.Point = endPoint;
                arcSegment.Size = new Size(radius, radius);

            }
        }
        private void UserControl_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            // A wheel Delta of 120 gives a step of 0.24 percent, and the result is clamped to
            // 0..100.
            double step = e.Delta / 500d;
            Value = Math.Max(0, Math.Min(100, Value + step));
        }
        private void CalcValue(Point clickPos)
        {
            Point cp = new Point(CircleGrid.ActualWidth / 2, CircleGrid.ActualHeight / 2);

            // The vector points from the click to the centre, and adding 180 degrees turns it
            // round. For example, a click below the centre gives -90 + 180 = 90, which is 25
            // percent and matches the drawing. A click to the left gives 50 percent.
            double dx = cp.X - clickPos.X;
            double dy = cp.Y - clickPos.Y;
            //https://stackoverflow.com/questions/4601307/atan-not-returning-the-correct-angle-for-certain-values
            //https://docs.microsoft.com/en-us/dotnet/api/system.math.atan2?view=net-6.0
            //https://docs.microsoft.com/en-us/dotnet/api/system.math.acos?view=net-6.0
            //https://math.stackexchange.com/questions/1021888/how-to-calculate-value-2-based-on-the-angle-between-value-1-and-value-3
            double angleRadians = Math.Atan2(dy, dx);
            double degrees1 = angleRadians * 180 / Math.PI;
            double angleDegrees = degrees1 + 180;
            double percent = angleDegrees * 100 / 360d;
            Value = percent;
        }
        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            CalcValue(e.GetPosition(CircleGrid));
        }

        private void CircleGrid_MouseMove(object sender, MouseEventArgs e)
        {
            // Moves only update `Value` while the left button is held, which makes the ring
            // draggable.
            if (Mouse.LeftButton == MouseButtonState.Pressed)
            {
                CalcValue(e.GetPosition(CircleGrid));
            }
        }

        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            DrawControl(Value);
        }
    }
}
