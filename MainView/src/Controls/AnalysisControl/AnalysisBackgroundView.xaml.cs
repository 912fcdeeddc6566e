/*
 * Code-behind whose constructor only loads the control's XAML via InitializeComponent.
 */
using System.Windows.Controls;

namespace MainView.Controls.AnalysisControl
{
    public partial class AnalysisBackgroundView : UserControl
    {
        public AnalysisBackgroundView()
        {
            InitializeComponent();
        }
    }
}
