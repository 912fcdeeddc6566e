/*
 * Shows progress as a ring-shaped arc. ValInPerc moves the arc's end point around (50,50), and
 * TextVal fills textLabel. No percent text is written here, so the arc alone shows the value.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace UIControls.ProgressBars
{
    /// <summary>
    /// Interaction logic for RadialProgressbar.xaml
    /// </summary>
    public partial class RadialProgressbar : UserControl
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("TextVal", typeof(string), typeof(RadialProgressbar), new PropertyMetadata("", TextChanged));

        public static readonly DependencyProperty PercentProperty = DependencyProperty.Register("ValInPerc", typeof(double), typeof(RadialProgressbar), new PropertyMetadata(20.0D, PercentChanged));
        public RadialProgressbar()
        {
            this.InitializeComponent();
        }

        //Event handler for Dependency Property change.
        private static void TextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var progressBar = d as RadialProgressbar;
            // The null check skips the update when the callback fires for an object that is not a
            // RadialProgressbar.
            if (progressBar != null)
                progressBar.textLabel.Content = e.NewValue?.ToString();
        }

        public string TextVal
        {
            get
            {
                return (string)GetValue(TextProperty);
            }
            set
            {
                SetValue(TextProperty, value);
            }
        }

        public double ValInPerc
        {
            get
            {
                return (double)GetValue(PercentProperty);
            }
            set
            {
                SetValue(PercentProperty, value);
            }
        }

        private static void PercentChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            double percent = (double)e.NewValue;
            double per = (percent < 0.1) ? 0.1 : percent;
            // Clamping to 0.1–99.9 keeps the arc from shrinking to nothing or closing so that its
            // end matches its start.
            per = (percent > 99.9) ? 99.9 : per;
            // Example: 50 percent gives 180 degrees, the limit above which IsLargeArc turns on.
            double ang = per * 360.0 / 100;

            Point center = new Point(50, 50);
            var mtrx = new RotateTransform(ang, center.X, center.Y).Value;
            var pie = sender as RadialProgressbar;

            // The end point is the path's start point rotated by ang about (50,50), so it stays on
            // the ring only if that point is the ring's centre.
            Point endPoint = Point.Multiply(new Point(pie.pathFigure.StartPoint.X, pie.pathFigure.StartPoint.Y), mtrx);

            pie.arcSegment.IsLargeArc = per > 50;
            pie.arcSegment.Point = endPoint;

        }
    }

}
