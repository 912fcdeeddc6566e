/*
 * Runs the automatic presentation of the 3D video displays. One EventScheduler calls
 * OnCheckElapsed, which picks the connected engine with the largest live difference and, when it
 * differs from _frontId, queues SelectedToFront and selects that engine in the core. ToFront is
 * the manual path: it queues the same move, sets _canChange to false and restarts the second
 * EventScheduler, whose OnUserCountElapsed sets it back to true. _frontId and _canChange are
 * shared by these timer callbacks and the public Start, Stop and ToFront calls. Start brings the
 * given device forward directly, and Stop stops both schedulers before sliding all displays away.
 */
using MainView.Controls.VideoDisplay;
using MainView.Control3D;
using MainView.Control3D.Structures;
using MainView.Helper;
using MainView.Positioning;
using MainView.Properties;
using Core.CoreInterface;
using Core.Processes;
using Lib.Processes;
using Lib.Processors;
using System;
using System.Collections.Generic;
using System.Windows.Media.Media3D;

namespace MainView.Controls.Live.AutoMode
{
    class InteractiveOrganizer
    {
        private System.Media.SoundPlayer _out;
        private System.Media.SoundPlayer _in;
        private EventScheduler _scheduler;
        private EventScheduler _countDown;
        private Control3DViewModel _control3d;
        /// <summary>
        /// While false, OnCheckElapsed does no automatic switching; ToFront sets it and
        /// OnUserCountElapsed clears it.
        /// </summary>
        private bool _canChange;
        /// <summary>
        /// Device id that is in front or already queued to move there; OnCheckElapsed and ToFront
        /// compare against it so the same device is not queued twice.
        /// </summary>
        private string _frontId;

        public InteractiveOrganizer(Control3DViewModel control3d)
        {
            _control3d = control3d;
            _canChange = true;
            _scheduler = new EventScheduler(10, true);
            _scheduler.ElapsedEvent += OnCheckElapsed;
            _countDown = new EventScheduler(20, false);
            _countDown.ElapsedEvent += OnUserCountElapsed;
            _in = new System.Media.SoundPlayer(Resources.zzip);
            // Loads the sound here so that the Play call in SelectedToFront has it ready.
            _in.Load();
        }

        private void OnCheckElapsed(object sender, EventArgs e)
        {
            try
            {
                if (_canChange)
                {
                    string currentId = GetActive();
                    // currentId is null when no engine is connected; an id equal to _frontId means
                    // that display is already in front, so nothing is queued.
                    if (currentId != null && currentId != _frontId)
                    {
                        // Set before the job runs, so the next tick does not queue the same device
                        // again while the move is pending.
                        _frontId = currentId;
                        // The move runs as a job on UIStatic.Processor, while the core selection
                        // is made on the dispatcher.
                        UIStatic.Processor.AddJob(new JobItem<string>(SelectedToFront, currentId));
                        DispatcherService.Invoke(() =>
                        {
                            CoreStatic.SelectEngine(currentId);
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions from a polling tick are handled here, so the EventScheduler callback
                // does not throw.
                Exceptions.ErrorHandler.Handle(ex, false);
            }
        }

        /// <summary>
        /// Returns the DeviceId of the Connected engine with the highest DifferenceInPerc, or null
        /// if none is Connected. Because of &gt;=, ties go to the engine met later, and an engine
        /// at 0% still wins: A=3.0 and B=3.0 yields B.
        /// </summary>
        private string GetActive()
        {
            string activeId = null;
            double diffPerc = 0;
            foreach (var engine in CoreStatic.Engines)
            {
                ProcessingEngine item = engine.Value;
                if (item.Settings.CaptureStatus.Value == Core.Processes.Structures.eCaptureStatus.Connected)
                {
                    if (item.Live.DifferenceInPerc >= diffPerc)
                    {
                        diffPerc = item.Live.DifferenceInPerc;
                        activeId = item.DeviceId;
                    }
                }
            }
            return activeId;
        }

        /// <summary>
        /// Sets IsShowActive on the engine whose DeviceId equals id and clears it on all other
        /// engines; a null id leaves every flag as it is.
        /// </summary>
        private void SetShowSate(string id)
        {
            if (id != null)
            {
                foreach (ProcessingEngine item in CoreStatic.GetAllEngines())
                {
                    item.Settings.IsShowActive.Value = item.DeviceId == id;
                }
            }
        }

        private void OnUserCountElapsed(object sender, EventArgs e)
        {
            _canChange = true;
        }

        /// <summary>
        /// SelectedToFront runs synchronously on the caller's thread here, not as a queued job.
        /// Restarting _countDown also restarts any manual hold from its beginning.
        /// </summary>
        public void Start(string id)
        {
            _frontId = id;
            _scheduler.ReStart();
            _countDown.ReStart();
            SelectedToFront(id);
        }

        /// <summary>
        /// The schedulers stop before Outro, so no tick can queue a move during the slide-out.
        /// Clearing _frontId makes the next poll or ToFront treat any device as new.
        /// </summary>
        public void Stop()
        {
            _scheduler.Stop();
            _countDown.Stop();
            Outro(null);
            _frontId = null;
        }

        /// <summary>
        /// A repeated id is ignored. Otherwise the move is queued and automatic switching is held
        /// off until _countDown elapses, counted from this call.
        /// </summary>
        public void ToFront(string id)
        {
            if (id != _frontId)
            {
                UIStatic.Processor.AddJob(new JobItem<string>(SelectedToFront, id));
                _frontId = id;
                _canChange = false;
                _countDown.ReStart();
            }

        }

        private bool Intro(string id)
        {
            List<ViewPort3DAndViewModel> displaysAll = null;
            DispatcherService.Invoke(() =>
            {
                displaysAll = _control3d.GetViewPortAndVM(eDisplayTypes.Video);
            });
            return true;
        }

        /// <summary>
        /// Leaves full screen, then shifts every video display by -90 on Y. The id argument is not
        /// read.
        /// </summary>
        private bool Outro(string id)
        {
            _control3d.ExitFullScreen();
            List<ViewPort3DAndViewModel> displaysAll = null;
            DispatcherService.Invoke(() =>
            {
                displaysAll = _control3d.GetViewPortAndVM(eDisplayTypes.Video);
            });
            DisplayPositioner.TranslateY(displaysAll, -90, 5);
            return true;
        }

        /// <summary>
        /// Applies the same -90 Y shift as Outro with 1 as the last argument, and does not leave
        /// full screen.
        /// </summary>
        public void HideAll()
        {
            List<ViewPort3DAndViewModel> displaysAll = null;
            DispatcherService.Invoke(() =>
            {
                displaysAll = _control3d.GetViewPortAndVM(eDisplayTypes.Video);
            });
            DisplayPositioner.TranslateY(displaysAll, -90, 1);
        }

        /// <summary>
        /// A null deviceId falls back to GetActive. First every display is pushed by -15 on Z. Then
        /// the selected display's position is read, and all displays are translated by its
        /// difference from (0, 0, -1.4). For example, if GetPos returns (2, 1, -18), the offsets
        /// are -2, -1 and 16.6, which land it at the target.
        /// </summary>
        private bool SelectedToFront(string deviceId)
        {
            double inFrontInZ = -15;
            deviceId = deviceId == null ? GetActive() : deviceId;
            SetShowSate(deviceId);
            Point3D selectedPosition = new Point3D(0, 0, -1.4);
            Point3D activePos = new Point3D(0, 0, 0);
            List<ViewPort3DAndViewModel> displaysAll = null;
            ViewPort3DAndViewModel selected = null;
            // The display lookup touches view models, so it runs on the dispatcher.
            DispatcherService.Invoke(() =>
            {
                displaysAll = _control3d.GetViewPortAndVM(eDisplayTypes.Video);
                selected = DisplayPositioner.GetDisplay(displaysAll, deviceId);
            });

            // If no display is bound to deviceId, nothing moves and no sound plays, but
            // SetShowSate has already updated the show flags.
            if (selected != null)
            {
                _in.Play();
                _control3d.ExitFullScreen();
                DisplayPositioner.TranslateZ(displaysAll, inFrontInZ, 10);
                DispatcherService.Invoke(() =>
                {
                    activePos = selected.ChildControlVM.GetPos();
                });

                DisplayPositioner.TranslateX(displaysAll, selectedPosition.X - activePos.X, 10);
                DisplayPositioner.TranslateY(displaysAll, selectedPosition.Y - activePos.Y, 10);
                DisplayPositioner.TranslateZ(displaysAll, selectedPosition.Z - activePos.Z, 10);
                _control3d.SetFullScreen(selected);
            }
            return true;
        }
    }
}
