/*
 * Main window code-behind plus the eControlName enum. Load and close are forwarded to
 * MainWindowViewModel commands when the DataContext is one.
 */
using System.ComponentModel;
using System.Windows;

namespace MainView.MainWindow
{
    public enum eControlName
    {
        Devices, CentralPanel, LogPanel, AnalysisPanel, HistoryPanel, LivePanel, Menu, BackMenu, LoadEngines, VersionPanel, UptimePanel, PolyInfoPanel, ShutDown
    }

    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            (DataContext as MainWindowViewModel)?.ViewIsInitialized.Execute(null);
        }

        /// <summary>
        /// The CancelEventArgs is not passed on, so the command cannot cancel the close.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            (DataContext as MainWindowViewModel)?.ViewClosing.Execute(null);
        }
    }
}
