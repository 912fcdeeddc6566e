/*
 * Code-behind for the live page: it builds the XAML content and applies the visibility the caller
 * passes, which is Hidden by default.
 */
using Lib.SystemComponentModel;
using MainView.Control3D;
using MainView.Controls.Live.AutoMode;
using MainView.Controls.Live.Structures;
using MainView.Controls.Live.ViewModes;
using MainView.Controls.ReportControl;
using MainView.Helper;
using MainView.Positioning;
using Core.CoreInterface;
using Core.Processes;
using System.Windows.Controls;

namespace MainView.Controls.Live
{
    /// <summary>
    /// Interaction logic for LiveView.xaml
    /// </summary>
    public partial class LiveView : UserControl
    {
        public LiveView(System.Windows.Visibility visibility=System.Windows.Visibility.Hidden)
		{
            InitializeComponent();
            // Set after InitializeComponent, so it overrides any Visibility given in the XAML.
            Visibility = visibility; 
        }  
    }
}
