using System.Windows.Controls;

namespace MainView.Controls.VideoDisplay.TopPanel
{
    /// <summary>
    /// Name, state, counters and the start/stop/record buttons of a live tile (DataContext: VideoDisplayViewModel)
    /// </summary>
    public partial class TopControlPanel : UserControl
    {
        public TopControlPanel()
        {
            // Content and bindings come from the XAML, with VideoDisplayViewModel as the
            // DataContext.
            InitializeComponent();
        }
    }
}
