/*
 * Exposes the system's percentage of committed memory in use, sampled from a Windows performance
 * counter each time Update is called.
 */
using Lib.SystemComponentModel;
using Logger;
using System;
using System.Diagnostics;

namespace MainView.Controls.Performance.SubPanels
{
    public class RAMViewModel :InotifyBase, IPerformance
    {
       
        private PerformanceCounter _performCounter = new PerformanceCounter("Memory", "% Committed Bytes In Use");
        private double _Percent;
        /// <summary>
        /// Reads the counter's next sample and publishes it through ValInPerc, so bindings update
        /// on every call.
        /// </summary>
        public void Update()
        {
            ValInPerc = _performCounter.NextValue();
        }
        public double ValInPerc
        {
            get { return _Percent; }
            set
            {
                _Percent = value;
                NotifyPropertyChanged(nameof(ValInPerc));
            }
        }
    }
}
