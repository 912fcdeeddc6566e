/*
 * Raises DateChangedEvent when the day of the month differs from the one last seen, checking on
 * each EventScheduler tick.
 */
using System;
using Lib.Processes;

namespace Core.Processes
{
    public class DateObserver
    {
        public event EventHandler<EventArgs> DateChangedEvent;

        EventScheduler _scheduler;
        int _currentDay;

        public DateObserver()
        {
            _currentDay = DateTime.Now.Day;
            _scheduler = new EventScheduler(60, true);
            _scheduler.ElapsedEvent += OnElapsed;
            _scheduler.ReStart();
        }

        void OnElapsed(object sender, EventArgs e)
        {
            // Handlers run before _currentDay is updated; if one throws, the day is not advanced
            // and the event fires again on the next tick.
            if (_currentDay != DateTime.Now.Day)
            {
                if (DateChangedEvent != null)
                    DateChangedEvent(this, new EventArgs());

                _currentDay = DateTime.Now.Day;
            }
        }
    }
}
