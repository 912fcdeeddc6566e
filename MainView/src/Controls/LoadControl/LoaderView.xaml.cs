/*
 * Code-behind whose constructor only loads the control's XAML content.
 */
using System.Windows.Controls;

namespace MainView.Controls.LoadControl
{
    public partial class LoaderView : UserControl
    {
        public LoaderView()
        {
            InitializeComponent();
        }
    }
}
