/*
 * WPF user control code-behind whose constructor loads the XAML-defined layout through
 * InitializeComponent.
 */
using System.Windows.Controls;
using System.Windows.Data;

namespace MainView.Controls.ContentFilter
{
    public partial class ContentFilterView : UserControl
    {
        public ContentFilterView()
        {
            InitializeComponent();
        }

        private void ListView_SourceUpdated(object sender, DataTransferEventArgs e)
        {

        }
    }
}
