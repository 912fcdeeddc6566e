/*
 * Code-behind for remote settings; the constructor only loads the XAML.
 */
using System.Windows.Controls;

namespace MainView.Controls.SettingsControl.RemoteSettings
{
    public partial class RemoteView : UserControl
    {
        public RemoteView()
        {
            InitializeComponent();
        }
    }
}
