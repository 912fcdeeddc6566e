/*
 * Code-behind for this settings panel; its constructor only loads the XAML content.
 */
using System.Windows.Controls;

namespace MainView.Controls.SettingsControl.MainSettingsPanel
{
    public partial class MainSettingsPanelView : UserControl
    {
        public MainSettingsPanelView()
        {
            InitializeComponent();
        }
    }
}
