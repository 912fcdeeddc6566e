/*
 * Holds two content presenters that show the given version and uptime elements, so a view can bind
 * to them as one info panel.
 */
using Lib.SystemComponentModel;
using System.Windows.Controls;

namespace MainView.Controls.MenuControl
{
    public class PolyInfoVM : InotifyBase
    {
        #region private members
        /// <summary>
        /// Created here, so VersionCP and UptimeCP are never null before the constructor assigns
        /// their content.
        /// </summary>
        private ContentPresenter _versionCP = new ContentPresenter();
        private ContentPresenter _uptimeCP = new ContentPresenter();
        #endregion private members

        /// <summary>
        /// Places the two elements into the presenters; the elements themselves are kept, not
        /// copied.
        /// </summary>
        public PolyInfoVM(System.Windows.FrameworkElement version, System.Windows.FrameworkElement uptime)
        {
            VersionCP.Content = version;
            UptimeCP.Content = uptime;
        }

        public ContentPresenter VersionCP
        {
            get { return _versionCP; }
            set
            {
                _versionCP = value;
                NotifyPropertyChanged(nameof(VersionCP));
            }
        }

        public ContentPresenter UptimeCP
        {
            get { return _uptimeCP; }
            set
            {
                _uptimeCP = value;
                NotifyPropertyChanged(nameof(UptimeCP));
            }
        }

    }
}
