/*
 * Groups the logging and tagging view models that the right-hand dashboard binds to, creating a
 * fresh instance of each.
 */
using Core.CoreInterface;
using Lib.Command;
using Lib.SystemComponentModel;
using MainView.Controls.LoggingControl;
using MainView.Controls.Tagging;
using Logger;
using System.Windows;
using UIControls;

namespace MainView.Controls.RightDashboard
{
    public class RightDashboardVM :InotifyBase
    {   
        #region properties

        public LoggingVM LoggingVM { get; set; }
        public TaggingViewModel TaggingVM { get; set; }
        #endregion

        #region Constructors
        /// <summary>
        /// Each instance builds its own TaggingViewModel, which subscribes to the shared tagger and
        /// settings on its own, apart from the one PerformanceViewModel creates.
        /// </summary>
        public RightDashboardVM()
        {
            LoggingVM = new LoggingVM();
            TaggingVM = new TaggingViewModel();
        }
        #endregion
    }
}
