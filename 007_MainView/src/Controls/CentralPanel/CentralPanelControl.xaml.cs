using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace MainView.Controls.CentralPanel
{
    public partial class CentralPanelControl : UserControl
    {
        public CentralPanelControl()
        {
            InitializeComponent();
        }
    }
}
