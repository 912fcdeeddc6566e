using System.Windows.Controls;

namespace UIControls.Navigation
{
    /// <summary>
    /// PTZ pad: pan/tilt in eight directions, stop, zoom in and out
    /// </summary>
    public partial class NavigationControl : UserControl
    {
        /// <summary>
        /// Layout and buttons come from the XAML; this class adds no handlers.
        /// </summary>
        public NavigationControl()
        {
            InitializeComponent();
        }
    }
}
