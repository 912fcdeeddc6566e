/*
 * Holds one bindable visibility value for the analysis background control and raises a change
 * notification every time it is set.
 */
using Lib.SystemComponentModel;
using System.Windows;

namespace MainView.Controls.AnalysisControl
{
    public class AnalysisBackgroundVM : InotifyBase
    {
        
        #region Properties
        private Visibility _controlVisibility;

        #endregion

        public Visibility ControlVisibility
        {
            get => _controlVisibility;
            set
            {
                _controlVisibility = value;
                NotifyPropertyChanged();
            }
        }
    }
}
