/*
 * Code-behind with no logic beyond loading its markup via InitializeComponent.
 */
using System.Windows.Controls;

namespace MainView.Controls.DevicesControl
{
    public partial class DevicesDashView : UserControl
    {
        public DevicesDashView()
        {
            InitializeComponent();
        }
    }
}
