using System.Windows.Controls;
using System.Windows.Input;

namespace MainView.Controls.Display
{
    /// <summary>
    /// One thumbnail of the history wall (DataContext: ImageDisplayViewModel); shows the player when fullscreen
    /// </summary>
    public partial class ImageDisplayView : UserControl
    {
        public ImageDisplayView()
        {
            InitializeComponent();
        }

        private void OnMouseEnter(object sender, MouseEventArgs e)
        {
            (DataContext as ImageDisplayViewModel)?.MouseEnterCommand.Execute(null);
        }

        private void OnMouseLeave(object sender, MouseEventArgs e)
        {
            (DataContext as ImageDisplayViewModel)?.MouseLeaveCommand.Execute(null);
        }
    }
}
