/*
 * Code-behind with a constructor that just loads the control's XAML content.
 */
using System.Windows.Controls;

namespace MainView.Controls.NeuralControl
{
    public partial class NeuralTrainerView : UserControl
    {
        public NeuralTrainerView()
        {
            InitializeComponent();
        }
    }
}
