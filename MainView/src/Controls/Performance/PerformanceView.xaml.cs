/*
 * Code-behind whose load and unload handlers run the data context's ViewIsInitialized and
 * ViewUnloaded commands with a null parameter; when DataContext is not a PerformanceViewModel,
 * neither handler does anything.
 */
using System.Windows;
using System.Windows.Controls;

namespace MainView.Controls.Performance
{
    public partial class PerformanceView : UserControl
    {
        public PerformanceView()
        {
            InitializeComponent();
        }

        private void PerformanceView_Loaded(object sender, RoutedEventArgs e)
        {
            (DataContext as PerformanceViewModel)?.ViewIsInitialized.Execute(null);
        }

        private void PerformanceView_Unloaded(object sender, RoutedEventArgs e)
        {
            (DataContext as PerformanceViewModel)?.ViewUnloaded.Execute(null);
        }
    }
}
