/*
 * Draws a two-ring clock: the inner ring stands for 0–12 hours and the outer ring for 12–24 hours.
 * TopTime and BottomTime mark a span, which is drawn as an arc on the ring or rings it covers,
 * plus two indicator dots. Each HistoryData in StatisticSource becomes a short radial line at its
 * creation time, sized from DiffPerc. All geometry comes from the current ActualWidth of the
 * ellipses and grids, so both drawings are rebuilt when the control resizes. Hovering a ring
 * highlights it and shows a tooltip with the time under the cursor; a click stores that time in
 * SelectedTime, taking the half of the day from the hovered ring.
 */
using DataBase.Structures;
using MainView.Controls.ClockStatistics.Control.Converters;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace MainView.Controls.ClockStatistics
{
    public partial class ClockStatisticsControl : UserControl
    {
        public ClockStatisticsControl()
        {
            InitializeComponent();
        }

        public static readonly DependencyProperty TopTimeProperty =
           DependencyProperty.Register("TopTime", typeof(DateTime), typeof(ClockStatisticsControl),
               new PropertyMetadata(default(DateTime), new PropertyChangedCallback(TopTimeChanged)));

        public DateTime TopTime
        {
            get { return (DateTime)this.GetValue(TopTimeProperty); }
            set { SetValue(TopTimeProperty, value); }
        }

        /// <summary>
        /// Either bound changes the span, so the arcs and indicators are redrawn from the current
        /// pair; then the label shows the new time as HH:mm:ss.
        /// </summary>
        private static void TopTimeChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            ClockStatisticsControl cntrl = sender as ClockStatisticsControl;
            cntrl.DrawTimeSegment(cntrl.TopTime, cntrl.BottomTime);
            cntrl.TopTimeLabel.Text = cntrl.TopTime.ToString("HH:mm:ss");
        }

        public static readonly DependencyProperty BottomTimeProperty =
              DependencyProperty.Register("BottomTime", typeof(DateTime), typeof(ClockStatisticsControl),
                  new PropertyMetadata(default(DateTime), new PropertyChangedCallback(BottomTimeChanged)));

        public DateTime BottomTime
        {
            get { return (DateTime)this.GetValue(BottomTimeProperty); }
            set { SetValue(BottomTimeProperty, value); }
        }

        private static void BottomTimeChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            ClockStatisticsControl cntrl = sender as ClockStatisticsControl;
            cntrl.DrawTimeSegment(cntrl.TopTime, cntrl.BottomTime);
            cntrl.BottomTimeLabel.Text = cntrl.BottomTime.ToString("HH:mm:ss");
        }

        public static readonly DependencyProperty SelectedTimeProperty =
              DependencyProperty.Register("SelectedTime", typeof(DateTime), typeof(ClockStatisticsControl),
              new PropertyMetadata(default(DateTime), new PropertyChangedCallback(SelectedTimeChanged)));

        public DateTime SelectedTime
        {
            get { return (DateTime)this.GetValue(SelectedTimeProperty); }
            set { SetValue(SelectedTimeProperty, value); }
        }

        private static void SelectedTimeChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            DateTime newValue = (DateTime)e.NewValue;
        }


        /// <summary>
        /// Nothing is drawn unless the start time of day is not after the end and both share the
        /// same day of month. The top call (count 0) first collapses both arcs to zero length and
        /// places the indicators. A span ending by noon goes on the inner ring, and one starting at
        /// or after noon goes on the outer ring. A span across noon, e.g. 10:00–14:00, is split
        /// into 10:00–12:00 (inner) and 12:00–14:00 (outer). The recursive calls get count 1, so
        /// they do not reset each other's arcs.
        /// </summary>
        private void DrawTimeSegment(DateTime startTime, DateTime endTime, int count = 0)
        {
            DateTime middleTime = new DateTime(startTime.Year, startTime.Month, startTime.Day, 12, 0, 0);

            if (startTime.TimeOfDay <= endTime.TimeOfDay && startTime.Day == endTime.Day)
            {
                double startAngle = ClockConverters.TimeToAngleRad(startTime);
                double endAngle = ClockConverters.TimeToAngleRad(endTime);

                if (count == 0)
                {
                    DrawArcSegmentOuter(0, 0, false);
                    DrawArcSegmentInner(0, 0, false);
                    DrawIndicator(startAngle, endAngle);
                }

                if (startTime.TimeOfDay <= endTime.TimeOfDay && endTime.TimeOfDay <= middleTime.TimeOfDay)
                {
                    // Over 6 hours is over half the 12-hour ring, so the large arc must be used;
                    // e.g. 1:00–8:00 is 7 hours, or 210 degrees.
                    bool large = (endTime.TimeOfDay - startTime.TimeOfDay).TotalHours > 6;
                    DrawArcSegmentInner(startAngle, endAngle, large);
                }
                else if (startTime.TimeOfDay >= middleTime.TimeOfDay && endTime.TimeOfDay > startTime.TimeOfDay)
                {
                    bool large = (endTime.TimeOfDay - startTime.TimeOfDay).TotalHours > 6;
                    DrawArcSegmentOuter(startAngle, endAngle, large);
                }
                else if (startTime.TimeOfDay <= middleTime.TimeOfDay && endTime.TimeOfDay > middleTime.TimeOfDay)
                {

                    DrawTimeSegment(startTime, middleTime, count += 1);
                    DrawTimeSegment(middleTime, endTime, count);
                }
            }
        }

        private double RadToAngle(double rad) => 229.1831180523293;

        /// <summary>
        /// The radius reaches the middle of the ring's stroke, so the arc overlays the stroke.
        /// Before layout the radius is not positive and nothing changes. Equal angles give a
        /// zero-length arc, which is how DrawTimeSegment hides the ring.
        /// </summary>
        private void DrawArcSegmentInner(double startAngle, double endAngle, bool isLarge)
        {
            double radius = (this.InnerGrid.ActualWidth - InnerEllipse.StrokeThickness) / 2;

            if (radius > 0)
            {
                Point center = new Point(this.NaviGrid.ActualWidth / 2, this.NaviGrid.ActualHeight / 2);

                segmentPathInner.StrokeThickness = InnerEllipse.StrokeThickness;
                pathFigure.StartPoint = AngleCircleIntersection(startAngle, radius, center);

                arcSegment.Point = AngleCircleIntersection(endAngle, radius, center);
                arcSegment.Size = new Size(radius, radius);
                arcSegment.IsLargeArc = isLarge;
            }
        }

        private void DrawArcSegmentOuter(double startAngle, double endAngle, bool isLarge)
        {
            double radius = (this.OuterGrid.ActualWidth - OuterEllipse.StrokeThickness) / 2;

            if (radius > 0)
            {
                Point center = new Point(this.NaviGrid.ActualWidth / 2, this.NaviGrid.ActualHeight / 2);

                segmentPathOuter.StrokeThickness = OuterEllipse.StrokeThickness;
                pathFigureOuter.StartPoint = AngleCircleIntersection(startAngle, radius, center);

                arcSegmentOuter.Point = AngleCircleIntersection(endAngle, radius, center);
                arcSegmentOuter.Size = new Size(radius, radius);
                arcSegmentOuter.IsLargeArc = isLarge;
            }
        }

        public static readonly DependencyProperty StatisticSourceProperty =
            DependencyProperty.Register("StatisticSource", typeof(ObservableCollection<HistoryData>), typeof(ClockStatisticsControl),
                new PropertyMetadata(null, new PropertyChangedCallback(NewEntryChanged)));

        public ObservableCollection<HistoryData> StatisticSource
        {
            get { return (ObservableCollection<HistoryData>)this.GetValue(StatisticSourceProperty); }
            set { SetValue(StatisticSourceProperty, value); }
        }

        /// <summary>
        /// InitEvents moves the change subscription to the new collection and clears the old lines;
        /// then the count label is updated and every entry is drawn. A null collection leaves the
        /// label as it was and draws nothing.
        /// </summary>
        private static void NewEntryChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            ((sender as ClockStatisticsControl)).InitEvents(e);
            ClockStatisticsControl cntrl = sender as ClockStatisticsControl;
            ObservableCollection<HistoryData> histDatas = (ObservableCollection<HistoryData>)e.NewValue;
            if (histDatas != null)
                cntrl.DataLabel.Text = histDatas.Count.ToString();
            cntrl.SortAndDraw(cntrl, histDatas);
        }

        /// <summary>
        /// Unhooking the old collection stops a replaced collection from triggering further
        /// redraws; only the assigned one stays subscribed.
        /// </summary>
        public void InitEvents(DependencyPropertyChangedEventArgs e)
        {
            dvh.Clear();
            ObservableCollection<HistoryData> newHistDatas = (ObservableCollection<HistoryData>)e.NewValue;
            ObservableCollection<HistoryData> oldHistDatas = (ObservableCollection<HistoryData>)e.OldValue;

            if (oldHistDatas != null)
            {
                oldHistDatas.CollectionChanged -= OnCollectionChanged;
            }

            if (newHistDatas != null)
            {
                newHistDatas.CollectionChanged += OnCollectionChanged;
            }
        }

        /// <summary>
        /// An Add action draws only the added items on top of the existing lines. Any other action
        /// (remove, replace, move, reset) clears the lines and redraws the whole collection. In
        /// both cases the label shows the full count.
        /// </summary>
        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            ObservableCollection<HistoryData> newHist = new ObservableCollection<HistoryData>();

            if (e.Action != NotifyCollectionChangedAction.Add)
            {
                dvh.Clear();
                newHist = (ObservableCollection<HistoryData>)sender;
            }
            else if (e.NewItems != null)
            {
                foreach (HistoryData hist in e.NewItems)
                {
                    newHist.Add(hist);
                }
            }

            DataLabel.Text = ((ObservableCollection<HistoryData>)sender).Count.ToString();
            SortAndDraw(this, newHist);
        }

        /// <summary>
        /// Positions depend on rendered sizes, so a resize clears the lines and redraws them and
        /// the span, once MiddleEllipse has a width.
        /// </summary>
        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            dvh.Clear();
            if (MiddleEllipse.ActualWidth > 0)
            {
                SortAndDraw(root, this.StatisticSource);
                DrawTimeSegment(TopTime, BottomTime);
            }
        }

        /// <summary>
        /// Builds one radial line per entry, in collection order, and draws them all in one call
        /// with thickness 1.5. Entries at or before noon start at the middle ellipse's half width
        /// less the inner and middle stroke thicknesses; later ones start at the half width itself.
        /// Null input draws nothing.
        /// </summary>
        private void SortAndDraw(ClockStatisticsControl ctl, ObservableCollection<HistoryData> historyDatas)
        {
            DateTime middleTime = new DateTime(1, 1, 1, 12, 0, 0);

            if (historyDatas != null)
            {
                List<Tuple<Point, Point>> lines = new List<Tuple<Point, Point>>();
                foreach (HistoryData hd in historyDatas)
                {
                    Tuple<Point, Point> line;
                    if (hd.CreationTime.TimeOfDay <= middleTime.TimeOfDay)
                    {
                        double length = ctl.MiddleEllipse.ActualWidth / 2 - (ctl.InnerEllipse.StrokeThickness + ctl.MiddleEllipse.StrokeThickness);
                        line = CreateLine(ctl, hd.CreationTime, hd.DiffPerc, length);
                    }
                    else
                    {
                        double length = ctl.MiddleEllipse.ActualWidth / 2;
                        line = CreateLine(ctl, hd.CreationTime, hd.DiffPerc, length);
                    }

                    lines.Add(line);
                }

                ctl.dvh.DrawLines(lines, 1.5);
            }
        }

        /// <summary>
        /// diffSize is raised to at least 30, scaled by 0.69 and capped at the inner stroke
        /// thickness. The line is then centered in a band of that thickness starting at length.
        /// E.g. stroke 30 and DiffPerc 40: 40 × 0.69 = 27.6, offset (30 − 27.6) / 2 = 1.2, so the
        /// line runs from length + 1.2 to length + 28.8. The tuple holds the outer point first.
        /// </summary>
        private Tuple<Point, Point> CreateLine(ClockStatisticsControl ctl, DateTime dateTime, double diffSize, double length)
        {

            double angle = ClockConverters.TimeToAngleRad(dateTime);
            Point ellipseCenter = new Point(ctl.NaviGrid.ActualWidth / 2, ctl.NaviGrid.ActualHeight / 2);
            double strokeThickness = ctl.InnerEllipse.StrokeThickness;
            diffSize = diffSize < 30 ? 30 : diffSize;
            double calcedDiffSize = diffSize * 0.69;
            calcedDiffSize = calcedDiffSize > strokeThickness ? strokeThickness : calcedDiffSize;

            double actualLength = (length) + ((strokeThickness - calcedDiffSize) / 2);

            Point start = new Point();
            Point end = new Point();

            start.X = ellipseCenter.X + Math.Cos(angle) * actualLength;
            start.Y = ellipseCenter.Y + Math.Sin(angle) * actualLength;

            end.X = ellipseCenter.X + Math.Cos(angle) * (actualLength + calcedDiffSize);
            end.Y = ellipseCenter.Y + Math.Sin(angle) * (actualLength + calcedDiffSize);
            return new Tuple<Point, Point>(end, start);
        }

        /// <summary>
        /// The angle from the cursor to OuterEllipse's center is turned by 270 degrees so that the
        /// top of the dial is 12 o'clock, then converted to 0–12 hours. The inner ring keeps that
        /// time, and the outer ring adds 12 hours. If neither ring is hovered, SelectedTime is left
        /// as it is. The date is 1/1/0001.
        /// </summary>
        private void UserControl_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Point center = new Point(OuterEllipse.ActualWidth / 2, OuterEllipse.ActualHeight / 2);

            double angle = ClockConverters.GetAngleBetweenPoints(e.GetPosition(OuterEllipse), center);

            // Example: with the cursor directly right of the center the angle is 180; 180 + 270 =
            // 450, which AngleToTime folds to 90, i.e. 3 hours.
            TimeSpan ts = ClockConverters.AngleToTime(angle + 180 + 90);
            DateTime dateTime = new DateTime(1, 1, 1, ts.Hours, ts.Minutes, ts.Seconds);
            dateTime.Add(ts);

            if (_isInnerMouseOver)
            {
                this.SelectedTime = dateTime;
            }
            else if (_isOuterMouseOver)
            {
                dateTime = dateTime.AddHours(12);
                this.SelectedTime = dateTime;
            }
        }

        /// <summary>
        /// The indicator drawing is cleared first, so only the current pair of dots shows. The end
        /// dot is drawn before the start dot, so the start dot stays on top when they overlap.
        /// </summary>
        private void DrawIndicator(double angleRadStart, double angleRadEnd)
        {
            Point start = GetIndicatorPoint(angleRadStart);
            Point end = GetIndicatorPoint(angleRadEnd);
            SolidColorBrush startBrush = (SolidColorBrush)new BrushConverter().ConvertFrom("#11E8FF");
            SolidColorBrush endBrush = (SolidColorBrush)new BrushConverter().ConvertFrom("#dddddd");
            dvhInteractive.Clear();
            dvhInteractive.DrawCircle(end, 5, 1, endBrush, true);
            dvhInteractive.DrawCircle(start, 5, 1, startBrush, true);
        }

        public Point GetIndicatorPoint(double angleRad)
        {
            Point center = new Point(this.NaviGrid.ActualWidth / 2, this.NaviGrid.ActualHeight / 2);
            // Inset by 5, the dot radius, so the dot stays inside the middle ellipse's edge.
            double radius = (this.MiddleEllipse.ActualWidth) / 2 - 5;
            double angle = angleRad;
            return new Point()
            {
                X = center.X + Math.Cos(angle) * radius,
                Y = center.Y + Math.Sin(angle) * radius
            };
        }

        /// <summary>
        /// Polar to screen point; with angles from TimeToAngleRad, −π/2 is the top of the dial.
        /// </summary>
        public Point AngleCircleIntersection(double angleRad, double radius, Point center)
        {
            return new Point()
            {
                X = center.X + Math.Cos(angleRad) * (radius - 0),
                Y = center.Y + Math.Sin(angleRad) * (radius - 0)
            };
        }


        /// <summary>
        /// Set by the MouseEnter and MouseLeave handlers below and read by UserControl_MouseDown to
        /// pick the half of the day a click means.
        /// </summary>
        bool _isInnerMouseOver = false;
        bool _isOuterMouseOver = false;
        /// <summary>
        /// Highlights the inner ring and shows its Path_0_12 overlay. MouseLeave restores the
        /// values and closes the tooltip that MouseMoveInner keeps open while over the ring.
        /// </summary>
        private void innerPath_MouseEnter(object sender, MouseEventArgs e)
        {
            this.Label012.FontSize = 30;
            this.Label012.Foreground = (Brush)Resources["ActiveBrush"];
            this.InnerEllipse.Opacity = 0.4;
            _isInnerMouseOver = true;
            Path_0_12.Visibility = Visibility.Visible;
        }

        private void innerPath_MouseLeave(object sender, MouseEventArgs e)
        {
            this.Label012.FontSize = 20;
            this.Label012.Foreground = Brushes.White;
            this.InnerEllipse.Opacity = 0.1;
            _isInnerMouseOver = false;
            Path_0_12.Visibility = Visibility.Hidden;
            ttInner.IsOpen = false;
        }

        private void outerPath_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.OuterEllipse.Opacity = 0.4;
        }

        private void outerPath_MouseEnter(object sender, MouseEventArgs e)
        {
            this.Label1224.FontSize = 30;
            this.Label1224.Foreground = (Brush)Resources["ActiveBrush"];
            this.OuterEllipse.Opacity = 0.4;
            _isOuterMouseOver = true;
            Path_12_24.Visibility = Visibility.Visible;
        }

        private void outerPath_MouseLeave(object sender, MouseEventArgs e)
        {
            this.Label1224.FontSize = 20;
            this.Label1224.Foreground = Brushes.White;
            this.OuterEllipse.Opacity = 0.1;
            _isOuterMouseOver = false;
            Path_12_24.Visibility = Visibility.Hidden;
            ttOuter.IsOpen = false;
        }

        /// <summary>
        /// Outer ring times are shifted by 12 hours; the inner ring uses 0.
        /// </summary>
        private void MouseMoveOuter(object sender, MouseEventArgs e)
        {
            MoveMouseOverClock(OuterEllipse, ttOuter, 12, e);
        }

        private void MouseMoveInner(object sender, MouseEventArgs e)
        {
            MoveMouseOverClock(InnerEllipse, ttInner, 0, e);
        }

        /// <summary>
        /// moves the tooltip for the mousehover over the clockstatistic control
        /// </summary>
        /// <param name="ellipse">border ellipse of the current element</param>
        private void MoveMouseOverClock(FrameworkElement ellipse, ToolTip toolTip, double offsetHours, MouseEventArgs e)
        {
            // Finds the time under the cursor the same way UserControl_MouseDown does, adds
            // offsetHours, and shows the time of day in a tooltip at the cursor's position
            // relative to the ellipse. The tooltip is opened only when closed, so further moves
            // just move it and update its text.
            Point mousePoint = e.GetPosition(ellipse);
            Point center = new Point(ellipse.ActualWidth / 2, ellipse.ActualHeight / 2);


            double angle = ClockConverters.GetAngleBetweenPoints(mousePoint, center);

            TimeSpan ts = ClockConverters.AngleToTime(angle + 180 + 90);
            DateTime dateTime = new DateTime(1, 1, 1, ts.Hours, ts.Minutes, ts.Seconds);
            dateTime.Add(ts);

            dateTime = dateTime.AddHours(offsetHours);

            toolTip.PlacementTarget = ellipse;
            toolTip.HorizontalOffset = mousePoint.X;
            toolTip.VerticalOffset = mousePoint.Y;

            if (!toolTip.IsOpen) toolTip.IsOpen = true;

            toolTip.Content = dateTime.TimeOfDay;
        }

    }
}
