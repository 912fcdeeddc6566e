/*
 * Shows how long the view model has existed as text, recomputed from the construction time on each
 * Update call.
 */
using System;
using Lib.SystemComponentModel;

namespace MainView.Controls.Performance.SubPanels
{
    public class UpTimeViewModel : InotifyBase, IPerformance
    {
        private DateTime _startDate;
        private string _upTime;

        public UpTimeViewModel()
        {
            // Uptime is measured from the moment this view model is built, not from system start.
            _startDate = DateTime.Now;
        }

        public string UpTime
        {
            get { return _upTime; }
            set
            {
                _upTime = value;
                NotifyPropertyChanged(nameof(UpTime));
            }
        }

        /// <summary>
        /// Days use at least three digits and the separators get spaces around them, so 1 day, 2 h,
        /// 3 min, 4 s reads "001 . 02 : 03 : 04".
        /// </summary>
        public void Update()
        {
            var upDatetime = DateTime.Now - _startDate;
            UpTime = upDatetime.ToString(@"ddd\.hh\:mm\:ss").Replace(":"," : ").Replace("."," . ");
        }
    }
}
