/*
 * Code-behind whose constructor only loads the XAML-defined content.
 */
using System.Windows.Controls;

namespace MainView.Controls.BackMenu
{
    public partial class BackMenuView : UserControl
    {
        public BackMenuView()
        {
            InitializeComponent();
        }
    }
}
