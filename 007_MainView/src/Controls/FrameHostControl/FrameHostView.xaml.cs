using System.Windows;
using System.Windows.Controls;


namespace MainView.Controls.FrameHostControl
{
    public partial class FrameHostView : UserControl
    {
        public FrameHostView()
        {
            InitializeComponent();
        }
    }
}
