/*
 * Code-behind whose constructor only loads the control's XAML content.
 */
using System.Windows.Controls;

namespace MainView.Controls.Uptime
{
    public partial class UpTimeView : UserControl
    {
        public UpTimeView()
        {
            InitializeComponent();
        }
    }
}
