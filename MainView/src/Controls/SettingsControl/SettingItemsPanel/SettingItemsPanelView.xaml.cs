/*
 * Code-behind for this settings panel; its constructor only loads the XAML content.
 */
using System.Windows.Controls;

namespace MainView.Controls.SettingsControl.SettingItemsPanel
{
    public partial class SettingItemsPanelView : UserControl
    {
        public SettingItemsPanelView()
        {
            InitializeComponent();
        }
    }
}
