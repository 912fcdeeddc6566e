/*
 * Code-behind whose constructor only loads the control's XAML content.
 */
using System.Windows.Controls;

namespace MainView.Controls.PolyInfoDisplay
{
    public partial class PolyInfoView : UserControl
    {
        public PolyInfoView()
        {
            InitializeComponent();
        }
    }
}
