/*
 * Code-behind whose constructor only loads the control's XAML content.
 */
using System.Windows.Controls;

namespace MainView.Controls.Tagging
{
    public partial class TaggingView : UserControl
    {
        public TaggingView()
        {
            InitializeComponent();
        }
    }
}
