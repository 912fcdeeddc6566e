/*
 * Code-behind for this settings panel; its constructor only loads the XAML content.
 */
using System.Windows.Controls;

namespace MainView.Controls.SettingsControl.SoftwareSettings
{
    public partial class SoftwareSettingsView : UserControl
    {
        public SoftwareSettingsView()
        {
            InitializeComponent();
        }
    }
}
