/*
 * Code-behind whose constructor only loads the control's XAML content.
 */
using System.Windows.Controls;

namespace MainView.SplahsScreen
{
    public partial class Splash2 : UserControl
    {
        public Splash2()
        {
            InitializeComponent();
        }
    }
}
