/*
 * Fills a bar to a percentage of its background width. The indicator width is recomputed both when
 * ValuePerc changes and when the size-change handler runs, because it depends on BgGrid's measured
 * width.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace UIControls.ProgressBars
{
    /// <summary>
    /// Interaction logic for HorizontalBar.xaml
    /// </summary>
    public partial class HorizontalBar : UserControl
    {
        public static readonly DependencyProperty ValuePercProperty = DependencyProperty.Register("ValuePerc", typeof(double), typeof(HorizontalBar), new PropertyMetadata(20.0, PercentChanged));


        public HorizontalBar()
        {
            this.InitializeComponent();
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
            var progressBar = sender as HorizontalBar;
            double val = (double)e.NewValue;
            progressBar.SetProgressbar(val);
        }

        private void Grid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // ActualWidth is 0 before layout, so a value set early only becomes visible once this
            // handler recomputes the width.
            SetProgressbar(ValuePerc);
        }

        private void SetProgressbar(double percent)
        {
            // Example: 30 percent of a 200-wide background gives 60. The value is not clamped
            // here.
            IndicatorGrid.Width = (1 * percent * BgGrid.ActualWidth) / 100;
            IndicatorGrid.Background = (Brush)Resources["ActiveBrush"];
        }
    }
}
