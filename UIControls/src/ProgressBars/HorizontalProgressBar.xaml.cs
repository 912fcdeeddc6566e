/*
 * Displays a labelled horizontal bar. LabelName and ExtraContent are copied into text blocks, and
 * ValuePerc sets the percent text, the indicator width and its colour. The width is a share of
 * BgGrid's ActualWidth, so SetProgressbar also reruns from the size-change handler to keep the
 * fill proportional after a resize.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace UIControls.ProgressBars
{
    /// <summary>
    /// Interaction logic for HorizontalProgressBar.xaml
    /// </summary>
    public partial class HorizontalProgressBar : UserControl
    {
        public static readonly DependencyProperty LabelNameProperty = DependencyProperty.Register("LabelName", typeof(string), typeof(HorizontalProgressBar), new PropertyMetadata("", TextChanged));

        /// <summary>
        /// The default of 20 is never passed to PercentChanged, because WPF raises the callback
        /// only on a change.
        /// </summary>
        public static readonly DependencyProperty ValuePercProperty = DependencyProperty.Register("ValuePerc", typeof(double), typeof(HorizontalProgressBar), new PropertyMetadata(20.0, PercentChanged));

        public static readonly DependencyProperty ExtraContentProperty = DependencyProperty.Register("ExtraContent", typeof(string), typeof(HorizontalProgressBar), new PropertyMetadata("", ExtraContentChanged));


        public HorizontalProgressBar()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Changes in Labelname value
        /// </summary>
        private static void TextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            HorizontalProgressBar progressBar = d as HorizontalProgressBar;

            // A null name is shown as empty text rather than passed through.
            if (e.NewValue != null)
                progressBar.NameLAbel.Text = e.NewValue.ToString();
            else
                progressBar.NameLAbel.Text = string.Empty;
        }

        public string LabelName
        {
            get
            {
                return (string)base.GetValue(LabelNameProperty);
            }
            set
            {
                base.SetValue(LabelNameProperty, value);
            }
        }

        public double ValuePerc
        {
            get
            {
                return (double)base.GetValue(ValuePercProperty);
            }
            set
            {
                base.SetValue(ValuePercProperty, value);
            }
        }

        private static void PercentChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var progressBar = sender as HorizontalProgressBar;
            double val = (double)e.NewValue;
            progressBar.SetProgressbar(val);
        }

        private static void ExtraContentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            HorizontalProgressBar progressBar = d as HorizontalProgressBar;
            // The cast succeeds for any stored value, since the property is registered as string.
            progressBar.ExtraInfo.Text = (string)e.NewValue;
        }

        public string ExtraContent
        {
            get
            {
                return (string)base.GetValue(ExtraContentProperty);
            }
            set
            {
                base.SetValue(ExtraContentProperty, value);
            }
        }

        private void Grid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Reapplies the current value because the fill width depends on the background's
            // rendered width, which is 0 until layout.
            SetProgressbar(ValuePerc);
        }

        private void SetProgressbar(double percent)
        {
            ValueLabel.Text = percent.ToString("F0") + " %";
            // Example: 45 percent of a 300-wide background gives 135.
            IndicatorGrid.Width = (1 * percent * BgGrid.ActualWidth) / 100;
            // The threshold compares the raw value, so 89.6 shows "90 %" but keeps the active
            // brush. From 90 upward the warning brush is used.
            IndicatorGrid.Background = percent >= 90 ? (Brush)Resources["WarningBrush"] : (Brush)Resources["ActiveBrush"];
        }
    }
}
