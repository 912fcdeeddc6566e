/*
 * Code-behind that routes the control's mouse double-click to the view model's command.
 */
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

        /// <summary>
        /// Nothing happens when the DataContext is not a FrameHostVM.
        /// </summary>
        private void OnMouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            (DataContext as FrameHostVM)?.MouseDoubleClickCommand.Execute(null);
        }
    }
}
