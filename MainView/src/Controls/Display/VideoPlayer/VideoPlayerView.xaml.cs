using System.Windows.Controls;
using System.Windows.Input;

namespace MainView.Controls.Display.VideoPlayer
{
    /// <summary>
    /// Playback bar of a fullscreen history tile (DataContext: VideoPlayerViewModel)
    /// </summary>
    public partial class VideoPlayerView : UserControl
    {
        public VideoPlayerView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Requests the frame at SelectedFrameIndex once the slider thumb is let go; ignored
        /// without a VideoPlayerViewModel DataContext.
        /// </summary>
        private void OnSliderReleased(object sender, MouseButtonEventArgs e)
        {
            (DataContext as VideoPlayerViewModel)?.SelectCommand.Execute(null);
        }
    }
}
