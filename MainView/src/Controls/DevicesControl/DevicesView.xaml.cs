/*
 * WPF user control code-behind that loads its XAML layout, selects the first list item after each
 * binding update, and scrolls a named scroll viewer by mouse wheel.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace MainView.Controls.DevicesControl
{
    public partial class DevicesView : UserControl
    {
        public DevicesView()
        {
            InitializeComponent();
        }

        private void CamlistView_TargetUpdated(object sender, DataTransferEventArgs e)
        {
            // The HasItems check skips empty lists.
            if (sender is ListView lv && lv.HasItems)
            {
                lv.SelectedIndex = 0;
            }
        }

        private void ListViewScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // A positive Delta means the wheel rolled up, so subtracting it scrolls upward;
            // Handled stops the inner list from also scrolling.
            scView.ScrollToVerticalOffset(scView.VerticalOffset - e.Delta);
            e.Handled = true;
        }

        private void CamlistView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            
        }

    }
}
