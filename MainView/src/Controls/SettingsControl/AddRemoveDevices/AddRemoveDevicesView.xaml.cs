/*
 * Code-behind for this settings panel; its constructor only loads the XAML content.
 */
using System.Windows.Controls;

namespace MainView.Controls.SettingsControl.AddRemoveDevices
{
    public partial class AddRemoveDevicesView : UserControl
    {
        public AddRemoveDevicesView()
        {
            InitializeComponent();
        }
    }
}
