/*
 * Feeds the performance panel with CPU, RAM, disk usage and uptime figures, refreshed by a
 * repeating scheduler. Each scheduler tick queues a job on the UI job processor, and that job runs
 * Update on the dispatcher so every sub view model raises its property changes on the UI thread.
 * The view's initialized and unloaded commands restart and stop the scheduler, and Closing stops
 * it as well. Disk bars start with the system drive and grow when an engine is added whose history
 * database sits on a drive not yet shown; _diskVMs and HddViewFrameworks are kept in step so each
 * bar has its view model beside it.
 */
using Core.CoreInterface;
using Core.Settings;
using Lib.Command;
using Lib.Processes;
using Lib.SystemComponentModel;
using Logger;
using MainView.Controls.CPUControl;
using MainView.Controls.Performance.SubPanels;
using MainView.Helper;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using Tools;
using UIControls.ProgressBars;

namespace MainView.Controls.Performance
{
    public class PerformanceViewModel : InotifyBase
    {
        private EventScheduler _scheduler;
        /// <summary>
        /// Pairs each progress bar in HddViewFrameworks with its disk view model, so updates and
        /// removals can reach both by drive root.
        /// </summary>
        private List<Tuple<FrameworkElement, DiscViewModel>> _diskVMs;
        #region properties

        public CPUViewModel CPUVM { get; set; }

        public RAMViewModel RAMVM { get; set; }

        public DiscViewModel DiscVM { get; set; }

        public UpTimeViewModel UptimeVM { get; set; }

        public MainView.Controls.Tagging.TaggingViewModel TaggingVM { get; set; }

        public ObservableCollection<FrameworkElement> HddViewFrameworks { get; set; } = new ObservableCollection<FrameworkElement>();


        #endregion

        #region constructors
        public PerformanceViewModel()
        {
            // Built once and never recreated; the ViewIsInitialized command restarts it and the
            // ViewUnloaded command or Closing stops it, so updates only run while the view is
            // loaded.
            _scheduler = new EventScheduler(1.0, true);
            _scheduler.ElapsedEvent += OnElapsedEvent;

            CPUVM = new CPUViewModel();
            RAMVM = new RAMViewModel();
            UptimeVM = new UpTimeViewModel();
            TaggingVM = new MainView.Controls.Tagging.TaggingViewModel();
            Core.CoreInterface.CoreStatic.EngineCollectionChanged += OnDeviceCollectionChanged;

            ViewIsInitialized = new RelayCommand(ViewIsInitializedCommand);
            ViewUnloaded = new RelayCommand(ViewUnloadedCommand);

            _diskVMs = new List<Tuple<FrameworkElement, DiscViewModel>>();
            // The system drive root, such as "C:\\", is listed first under the name "System".
            this.AddDisk("System", Path.GetPathRoot(Environment.SystemDirectory));
        }
        #endregion

        #region Event handling

        /// <summary>
        /// Only additions matter. A history database path such as "D:\\Data\\history.db" gives the
        /// root "D:\\", which is added as "Storage" when that drive exists and is not already
        /// listed, so a database on the system drive adds no second bar. An empty path adds
        /// nothing.
        /// </summary>
        private void OnDeviceCollectionChanged(object sender, EngineCollectionChnagedArgs e)
        {
            if (e.IsAdd)
            {
                if (e.Engine.Settings.HistoryDbPath.Value != string.Empty)
                {
                    FileInfo fileInfo = new FileInfo(e.Engine.Settings.HistoryDbPath.Value);
                    string drive = System.IO.Path.GetPathRoot(fileInfo.FullName);
                    if (Directory.Exists(drive) && !IsDriveExists(drive))
                    {
                        // Run through the dispatcher because the new progress bar and the change
                        // to the bound collection must happen on the UI thread, while this event
                        // may arrive from another thread.
                        DispatcherService.Invoke(() => AddDisk("Storage", drive));
                    }
                }
            }
        }

        /// <summary>
        /// Creates a bar bound one way to the disk view model's percentage and label, then records
        /// the pair in both lists so Update refreshes it and the view shows it.
        /// </summary>
        private void AddDisk(string name, string drive)
        {
            DiscViewModel discVM = new DiscViewModel(name, drive);
            var hBar = new HorizontalProgressBar();
            hBar.DataContext = discVM;
            FrameworkBinding.CreateBinding(discVM, nameof(discVM.ValuePerc), hBar, HorizontalProgressBar.ValuePercProperty, BindingMode.OneWay);
            FrameworkBinding.CreateBinding(discVM, nameof(discVM.Name), hBar, HorizontalProgressBar.LabelNameProperty, BindingMode.OneWay);
            _diskVMs.Add(new Tuple<FrameworkElement, DiscViewModel>(hBar, discVM));
            HddViewFrameworks.Add(hBar);
        }

        /// <summary>
        /// Matches drive roots by plain string equality, so the check depends on the root text
        /// being written the same way each time.
        /// </summary>
        private bool IsDriveExists(string drive)
        {
            foreach(var item in _diskVMs)
            {
                if (item.Item2.Drive == drive)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// The matching pair is only remembered inside the loop and removed after it, because
        /// removing from _diskVMs while enumerating it would throw; the bar loses its data context
        /// and leaves the view first.
        /// </summary>
        private void RemoveDisk(string drive)
        {
            Tuple<FrameworkElement, DiscViewModel> toBeRemoved = null;
            foreach (var item in _diskVMs)
            {
                if (item.Item2.Drive == drive)
                {
                    item.Item1.DataContext = null;
                    toBeRemoved = item;
                    HddViewFrameworks.Remove(item.Item1);
                }
            }
           if(toBeRemoved !=null)
                _diskVMs.Remove(toBeRemoved);
        }

        /// <summary>
        /// Queues the refresh as a job instead of running it on the timer's thread.
        /// </summary>
        private void OnElapsedEvent(object sender, EventArgs e)
        {
            Lib.Processors.JobItem<bool> jobItem = new Lib.Processors.JobItem<bool>(Update, true);
            UIStatic.Processor.AddJob(jobItem, false);
        }

        #endregion

        #region Commands handling

        public ICommand ViewIsInitialized { get; set; }
        public void ViewIsInitializedCommand(object parameters)
        {
            try
            {
                _scheduler.ReStart();
            }
            catch (Exception ex)
            {
                Logging.Log(ex);
            }
        }

        public ICommand ViewUnloaded { get; set; }
        public void ViewUnloadedCommand(object parameters)
        {
            try
            {
                _scheduler.Stop();
            }
            catch (Exception ex)
            {
                Logging.Log(ex);
            }
        }
        #endregion

        #region methods
        /// <summary>
        /// The whole refresh runs in one dispatcher call so all figures change together on the UI
        /// thread. The TaggingVM is not refreshed here; it updates from its own events. Always
        /// returns true to the job processor.
        /// </summary>
        private bool Update(bool val)
        {
            DispatcherService.Invoke(() =>
            {
                if (CPUVM != null)
                    CPUVM.Update();

                if (RAMVM != null)
                    RAMVM.Update();

                foreach(var item in _diskVMs)
                {
                    if (item.Item2 != null)
                        item.Item2.Update();
                }

                UptimeVM.Update();
            });

            return true;
        }

        public void Closing()
        {
            try
            {
                _scheduler.Stop();
            }
            catch (Exception ex)
            {
                Logging.Log(ex);
            }
        }

        #endregion methods
    }
}
