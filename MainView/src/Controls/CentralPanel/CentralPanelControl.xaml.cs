/*
 * Forwards each new width of the left grid to the bound CentralPanelVM's GridWidthChangedCommand;
 * with any other DataContext, size changes are ignored.
 */
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace MainView.Controls.CentralPanel
{
    public partial class CentralPanelControl : UserControl
    {
        public CentralPanelControl()
        {
            InitializeComponent();
        }

        private void gridLeft_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            (DataContext as CentralPanelVM)?.GridWidthChangedCommand.Execute(e.NewSize.Width);
        }
    }
}
