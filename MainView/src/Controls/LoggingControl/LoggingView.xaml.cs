/*
 * Code-behind whose load handler calls UpdateId(null) on a LoggingVM data context and does nothing
 * for any other or null data context.
 */
using System.Windows;
using System.Windows.Controls;

namespace MainView.Controls.LoggingControl
{
    public partial class LoggingView : UserControl
    {
        public LoggingView()
        {
            InitializeComponent();
        }

        private void LoggingView_Loaded(object sender, RoutedEventArgs e)
        {
            (DataContext as LoggingVM)?.UpdateId(null);
        }
    }
}
