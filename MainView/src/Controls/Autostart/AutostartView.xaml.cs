/*
 * Code-behind that only loads its XAML markup in the constructor.
 */
using System.Windows.Controls;

namespace MainView.Controls.Autostart
{
    public partial class AutostartView : UserControl
    {
        public AutostartView()
        {
            InitializeComponent();
        }
    }
}
