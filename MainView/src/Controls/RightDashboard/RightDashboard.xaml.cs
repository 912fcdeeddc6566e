/*
 * Code-behind whose constructor only loads the control's XAML content.
 */
using System.Windows.Controls;

namespace MainView.Controls.RightDashboard
{
    public partial class RightDashboard : UserControl
    {
        public RightDashboard()
        {
            InitializeComponent();
        }
    }
}
