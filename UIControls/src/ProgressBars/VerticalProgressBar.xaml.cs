/*
 * Shows a percentage as a vertical line. ValInPerc sets the line's end point and the percent text,
 * and TextVal sets textLabel.
 */
using System.Windows;
using System.Windows.Controls;

namespace UIControls.ProgressBars
{
    /// <summary>
    /// Interaction logic for VerticalProgressBar.xaml
    /// </summary>
    public partial class VerticalProgressBar : UserControl
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("TextVal", typeof(string), typeof(VerticalProgressBar), new PropertyMetadata("", TextChanged));

        /// <summary>
        /// The default of 20 is never passed to PercentChanged, since the callback runs only when
        /// the value changes.
        /// </summary>
        public static readonly DependencyProperty PercentProperty = DependencyProperty.Register("ValInPerc", typeof(double), typeof(VerticalProgressBar), new PropertyMetadata(20.0D, PercentChanged));

        public VerticalProgressBar()
        {
            InitializeComponent();
        }

        //Event handler for Dependency Property change.
        private static void TextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var progressBar = d as VerticalProgressBar;
            progressBar.textLabel.Text = e.NewValue?.ToString();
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
            get { return (double)GetValue(PercentProperty); }
            set { SetValue(PercentProperty, value); }
        }

        private static void PercentChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            VerticalProgressBar progressBar = sender as VerticalProgressBar;
             // There is no clamping here, so values outside 0–100 go straight into both the text
             // and the line length.
             double val = (double)e.NewValue;
            // F0 drops the decimals; for example, 42.6 shows as "43 %".
            progressBar.label1.Text = val.ToString("F0") + " %";
            // Negative Y runs upward, and each percent adds 2 units. So 50 percent ends at
            // (0,-100) and 100 percent ends at (0,-200).
            progressBar.lineSegment.Point = new Point(0, -2 * val);
        }
    }
}
