using System.Windows.Controls;

namespace MainView.Controls.Live.LiveSettingsPanel
{
    public partial class LiveRemoteView : UserControl
    {
        public LiveRemoteView()
        {
            // Builds the control's content from its paired XAML markup before any use.
            InitializeComponent();
        }
    }
}
