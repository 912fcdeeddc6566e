/*
 * Draws a month calendar on a grid of 42 day cells and lets the user pick a day by clicking. When
 * the control loads, the cells are gathered in row order and a MouseDown handler is attached to
 * each. The InitMonth method then lays out the month held in _selectedDate. Each cell's Tag holds
 * its day number, or an empty string when the cell lies outside the month. Setting SelectedTime,
 * or clicking a cell, redraws the grid. The previous and next buttons change only the month shown,
 * not the selected date.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace UIControls.Date
{
    /// <summary>
    /// CalendarControl.xaml 的交互逻辑
    /// </summary>
    public partial class CalendarControl : UserControl
    {
        /// <summary>
        /// Registered with a change callback, so any new value, from code or binding, moves the
        /// shown month to that date.
        /// </summary>
        public static readonly DependencyProperty SelectedTimeProperty =DependencyProperty.Register("SelectedTime", typeof(DateTime), typeof(CalendarControl), new PropertyMetadata(DateTime.Now, new PropertyChangedCallback(TimeChanged)));
        /// <summary>
        /// 选中的日期
        /// </summary>
        public DateTime SelectedTime
        {
            get { return (DateTime)this.GetValue(SelectedTimeProperty); }
            set { SetValue(SelectedTimeProperty, value); }
        }
        /// <summary>
        /// The grid is only redrawn once the cells have been gathered in ctl_Loaded; before that,
        /// only _selectedDate is updated, and the first load draws it.
        /// </summary>
        private static void TimeChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            CalendarControl sd = sender as CalendarControl;
            sd._selectedDate = (DateTime)e.NewValue;
            if (sd._controls.Count>0)
            {
                
                sd.InitMonth();
            }
        }
        /// <summary>
        /// Chooses which month is shown, using only its year and month; it can differ from
        /// SelectedTime after paging with the buttons.
        /// </summary>
        private DateTime _selectedDate = DateTime.Today;
        /// <summary>
        /// The 42 cells in grid order: index = row * 7 + column, and column 0 is Monday.
        /// </summary>
        private List<FrameworkElement> _controls = new List<FrameworkElement>();
        
        public CalendarControl()
        {
            InitializeComponent();
        }
        /// <summary>
        /// The order of the calls below sets the index of each cell, which InitMonth relies on for
        /// layout, so rows and columns must not be reordered.
        /// </summary>
        private void InitCtl()
        {
            _controls.Add(d0);
            _controls.Add(d1);
            _controls.Add(d2);
            _controls.Add(d3);
            _controls.Add(d4);
            _controls.Add(d5);
            _controls.Add(d6);

            _controls.Add(d10);
            _controls.Add(d11);
            _controls.Add(d12);
            _controls.Add(d13);
            _controls.Add(d14);
            _controls.Add(d15);
            _controls.Add(d16);

            _controls.Add(d20);
            _controls.Add(d21);
            _controls.Add(d22);
            _controls.Add(d23);
            _controls.Add(d24);
            _controls.Add(d25);
            _controls.Add(d26);

            _controls.Add(d30);
            _controls.Add(d31);
            _controls.Add(d32);
            _controls.Add(d33);
            _controls.Add(d34);
            _controls.Add(d35);
            _controls.Add(d36);

            _controls.Add(d40);
            _controls.Add(d41);
            _controls.Add(d42);
            _controls.Add(d43);
            _controls.Add(d44);
            _controls.Add(d45);
            _controls.Add(d46);

            _controls.Add(d50);
            _controls.Add(d51);
            _controls.Add(d52);
            _controls.Add(d53);
            _controls.Add(d54);
            _controls.Add(d55);
            _controls.Add(d56);

            RegisterEvent();
        }
        private void RegisterEvent()
        {
            foreach (FrameworkElement element in _controls)
            {
                element.MouseDown += OnSelectedEvent; 
            }
        }
        /// <summary>
        /// The cell's Tag gives the day number, and the year and month come from the month on show.
        /// Cells outside the month carry an empty Tag and are ignored. Setting SelectedTime to a
        /// new value already redraws through TimeChanged. The explicit InitMonth also covers
        /// clicking the day that is already selected, because then the value does not change and
        /// the callback does not fire.
        /// </summary>
        private void OnSelectedEvent(object sender,MouseButtonEventArgs e)
        {
            FrameworkElement frameworkElement= sender as FrameworkElement;
            if(frameworkElement!=null&&frameworkElement.Tag!=null&&frameworkElement.Tag.ToString()!= string.Empty)
            {
                int day = Convert.ToInt32(frameworkElement.Tag);
                SelectedTime=new DateTime(_selectedDate.Year, _selectedDate.Month, day);
                InitMonth();
            }
        }
        private void ClearSelection()
        {
            foreach (FrameworkElement element in _controls)
            {
                (element as OneDayControl).Background = System.Windows.Media.Brushes.Transparent;
            }
        }
        private void InitMonth()
        {
            // The month name follows the current culture, while the grid always starts on Monday.
            this.YearMonth.Text = _selectedDate.Year.ToString() + " " + CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(_selectedDate.Month);
            DateTime firstDay = new DateTime(_selectedDate.Year, _selectedDate.Month, 1);
            // begin is the number of empty cells before day 1, counting from Monday as 0, so a
            // month that starts on Sunday gets 6.
            int begin = 0;
            switch (firstDay.DayOfWeek)
            {
                case DayOfWeek.Monday:
                    begin = 0;
                    break;
                case DayOfWeek.Tuesday:
                    begin = 1;
                    break;
                case DayOfWeek.Wednesday:
                    begin = 2;
                    break;
                case DayOfWeek.Thursday:
                    begin = 3;
                    break;
                case DayOfWeek.Friday:
                    begin = 4;
                    break;
                case DayOfWeek.Saturday:
                    begin = 5;
                    break;
                case DayOfWeek.Sunday:
                    begin = 6;
                    break;
            }
            // Every cell is reset first, so leftovers from the previously shown month (Tags,
            // highlights) are cleared.
            foreach (FrameworkElement element in _controls)
            {
                element.Tag = string.Empty;
                OneDayControl ctl = element as OneDayControl;
                ctl.Background = System.Windows.Media.Brushes.Transparent;
                ctl.Foreground = System.Windows.Media.Brushes.White;
            }
            // Day i goes to index begin + i - 1. For a 31-day month starting on Wednesday (begin
            // 2), day 1 lands in d2 and day 31 in index 32, which is d44. At most 6 + 31 = 37
            // cells are used, so 42 is enough.
            for (int i = 1; i <= DateTime.DaysInMonth(_selectedDate.Year,_selectedDate.Month); i++)
            {
                FrameworkElement fcontrol = _controls[i + begin-1];

                if (IsSameDate(DateTime.Today, new DateTime(_selectedDate.Year, _selectedDate.Month, i)))
                {
                    (fcontrol as OneDayControl).Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#77777777");
                    (fcontrol as OneDayControl).Foreground = System.Windows.Media.Brushes.White;
                }
                
                // This check comes after the today check, so when today is also the selected day,
                // the selection colours win.
                if (IsSameDate(SelectedTime, new DateTime(_selectedDate.Year, _selectedDate.Month, i)))
                {
                    (fcontrol as OneDayControl).Background = (SolidColorBrush)Resources["ActiveBrush"]; ;
                    (fcontrol as OneDayControl).Foreground = System.Windows.Media.Brushes.Black;
                }
                fcontrol.Tag = i;
            }
        }
        /// <summary>
        /// Compares only the calendar date, so the time part of SelectedTime (its default is
        /// DateTime.Now) does not matter.
        /// </summary>
        private bool IsSameDate(DateTime date1, DateTime date2)
        {
            if (date1.Day == date2.Day && date1.Month == date2.Month && date1.Year == date2.Year)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        private void ctl_Loaded(object sender, RoutedEventArgs e)
        {
            // The guard keeps the cells from being listed again and the handlers from being
            // attached twice if Loaded fires more than once.
            if (_controls.Count == 0)
                InitCtl();
            InitMonth();
        }

        private void Previous_Click(object sender, RoutedEventArgs e)
        {
            // AddMonths clamps the day to the end of the target month (31 March becomes 28 or 29
            // February). The day is never used for layout, so paging by month works the same from
            // any day.
            _selectedDate = _selectedDate.AddMonths(-1);
            InitMonth();
        }

        private void Next_Click(object sender, RoutedEventArgs e)
        {
            _selectedDate = _selectedDate.AddMonths(1); ;
            InitMonth();
        }
    }
}
