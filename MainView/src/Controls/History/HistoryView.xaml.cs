/*
 * Code-behind for the history screen; it loads the XAML layout and starts the control collapsed
 * until its visibility is changed.
 */
using Core.ImagingCore;
using Core.Tools;
using MainView.Controls.Display;
using MainView.Controls.History.Processors;
using MainView.Helper;
using System.Windows;
using System.Windows.Controls;
using UIControls.AreaSelector;


namespace MainView.Controls.History
{
    public partial class HistoryView : UserControl
    {

        public HistoryView()
        {
            InitializeComponent();
            this.Visibility = Visibility.Collapsed;
        }
    }
}
