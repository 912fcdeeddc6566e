using System.Windows.Controls;

namespace UIControls.Date
{
    /// <summary>
    /// One day cell of the CalendarControl
    /// </summary>
    public partial class OneDayControl : UserControl
    {
        /// <summary>
        /// CalendarControl sets each cell's Background, Foreground and Tag. Tag holds the day
        /// number.
        /// </summary>
        public OneDayControl()
        {
            InitializeComponent();
        }
    }
}
