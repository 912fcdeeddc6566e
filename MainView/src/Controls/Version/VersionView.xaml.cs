/*
 * Code-behind whose constructor only loads the control's XAML content.
 */
using System.Windows.Controls;

namespace MainView.Controls.Version
{
    public partial class VersionView : UserControl
    {
        public VersionView()
        {
            InitializeComponent();
        }
    }
}
