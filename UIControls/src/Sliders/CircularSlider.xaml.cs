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
        private void DrawControl(double value)
        {
            double width_circle = (CircleGrid.ActualWidth - InnerEllipse.StrokeThickness) / 2;

            if (width_circle > 0)
            {
                double num1 = value > 100 ? 100 : value;
                double ANGLE = num1 * 360 / 100.0;
                Point origin = new Point(CircleGrid.ActualWidth / 2.0, CircleGrid.ActualHeight / 2.0);
                RotateTransform rotateTransform = new RotateTransform(ANGLE >= 360.0 ? 359.0 : ANGLE, origin.X, origin.Y);

                System.Windows.Media.Matrix value_0 = rotateTransform.Value;

                Point point_0 = new Point(CircleGrid.ActualWidth - InnerEllipse.StrokeThickness / 2.0, CircleGrid.ActualHeight / 2.0);

                Point point_1 = Point.Multiply(point_0, value_0);

                label1.Content = $"{num1.ToString("#.0")} %";
                segmentPathInner.StrokeThickness = InnerEllipse.StrokeThickness;
                pathFigure.StartPoint = point_0;
                arcSegment.IsLargeArc = num1 > 50;
                arcSegment.Point = point_1;
                arcSegment.Size = new Size(width_circle, width_circle);

            }
        }
        private void UserControl_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            double value = e.Delta / 500d;
            Value = Math.Max(0, Math.Min(100, Value + value));
        }
        private void CalcValue(Point pt1)
        {
            Point cp = new Point(CircleGrid.ActualWidth / 2, CircleGrid.ActualHeight / 2);

            double dXBääääääÄÄÄÄÄÄ = cp.X - pt1.X;
            double dYBääääääÄÄÄÄÄÄ = cp.Y - pt1.Y;
            //https://stackoverflow.com/questions/4601307/atan-not-returning-the-correct-angle-for-certain-values
            //https://docs.microsoft.com/en-us/dotnet/api/system.math.atan2?view=net-6.0
            //https://docs.microsoft.com/en-us/dotnet/api/system.math.acos?view=net-6.0
            //https://math.stackexchange.com/questions/1021888/how-to-calculate-value-2-based-on-the-angle-between-value-1-and-value-3
            double angleRadians = Math.Atan2(dYBääääääÄÄÄÄÄÄ, dXBääääääÄÄÄÄÄÄ);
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
