/*
 * Exposes total processor load as a bindable percentage. Each Update call samples a processor
 * performance counter and pushes the result to listeners.
 */
using Lib.SystemComponentModel;
using MainView.Controls.Performance.SubPanels;

namespace MainView.Controls.CPUControl
{
    public class CPUViewModel : Lib.SystemComponentModel.InotifyBase, IPerformance
    {      
        private double _Percent;
        public double ValInPerc
        {
            get { return _Percent; }
            // This setter notifies on every assignment, even when the value is unchanged.
            set
            {
                _Percent = value;
                NotifyPropertyChanged("ValInPerc");
            }
        }

        private System.Diagnostics.PerformanceCounter _performCounter = new System.Diagnostics.PerformanceCounter("Processor", "% Processor Time", "_Total");
        public  CPUViewModel()
        {
        }
        public  void Update()
        {
            // A rate counter needs two samples, so the first NextValue returns 0; later calls give
            // the load since the previous call.
            ValInPerc = _performCounter.NextValue();
        }       
    }
}
