/*
 * Reports how full one drive is as a percentage for a bound progress bar, recomputed from the
 * drive's free and total space on each Update call.
 */
using Lib.SystemComponentModel;
using System;
using System.Diagnostics;
using System.IO;

namespace MainView.Controls.Performance.SubPanels
{
    public class DiscViewModel : InotifyBase,IPerformance
    {
        private PerformanceCounter _performCounter = new PerformanceCounter("Memory", "Available MBytes", true);
        private string _name;
        private double _Percent;

        public string Drive { get; set; }
       
        /// <summary>
        /// The label joins the name and root with three spaces, so "System" on "C:\\" shows as
        /// "System   C:\\".
        /// </summary>
        public DiscViewModel(string name,string drive)
        {
            Drive = drive;
            this.Name = name + "   "+ drive;
        }

        /// <summary>
        /// Used space as a percentage: with 500 GB total and 125 GB free this gives 100 - 25 = 75.
        /// When the drive cannot be read, for example because it is not ready, the error is logged
        /// and the last value stays shown.
        /// </summary>
        public void Update()
        {
            try
            {
                DriveInfo driveInfo = new DriveInfo(Drive);
                ValuePerc = (100.0) - ((double)driveInfo.TotalFreeSpace * 100.0) / (double)driveInfo.TotalSize;
            }
            catch(Exception ex)
            {
                Logger.Logging.Log(ex);
            }
        }


        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                NotifyPropertyChanged(nameof(Name));
            }
        }

        public double ValuePerc
        {
            get { return _Percent; }
            set
            {
                _Percent = value;
                NotifyPropertyChanged(nameof(ValuePerc));
            }
        }
    }
}
