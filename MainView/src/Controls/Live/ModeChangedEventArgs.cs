/*
 * Carries the live mode that a mode change has switched to.
 */
using MainView.Controls.Live.Structures;

namespace MainView.Controls.Live
{
    public class ModeChangedEventArgs
    {
        public eLiveMode NewMode { get; set; }
    }
}
