/*
 * Vertical slider for a numeric setting. A click, a drag on ClickGrid or a wheel turn becomes a
 * new value, which is clamped to Min..Max, rounded when whole numbers are required, and written to
 * Value. Value's change callback then updates the text and the height of ProgressGrid. The height
 * also updates on resize, because it depends on ClickGrid's actual height.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace UIControls.Controls
{
    /// <summary>
    /// Settings editor: vertical slider with a double Value between Min and Max, whole numbers only if isInteger
    /// </summary>
    public partial class RangeSliderVSC : UserControl
    {
        /// <summary>
        /// Set once in the constructor; it selects rounding, the text format and the wheel step.
        /// </summary>
        private readonly bool _isInteger;

        public static readonly DependencyProperty LabelProperty =
            DependencyProperty.Register(nameof(Label), typeof(string), typeof(RangeSliderVSC), new PropertyMetadata(""));

        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register(nameof(Value), typeof(double), typeof(RangeSliderVSC),
                new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged));

        public static readonly DependencyProperty CommentProperty =
            DependencyProperty.Register(nameof(Comment), typeof(string), typeof(RangeSliderVSC), new PropertyMetadata(null, OnCommentChanged));

        /// <param name="min">one end of the range</param>
        /// <param name="max">the other end (the two are ordered here)</param>
        public RangeSliderVSC(double min, double max, bool isInteger)
        {
            InitializeComponent();
            Root.DataContext = this;
            // For example, (10, 0) gives Min 0 and Max 10.
            Min = Math.Min(min, max);
            Max = Math.Max(min, max);
            _isInteger = isInteger;
            // Before layout ActualHeight is 0, so the bar starts empty until SizeChanged draws it
            // again.
            UpdateControls();
        }

        public double Min { get; }

        public double Max { get; }

        public string Label
        {
            get => (string)GetValue(LabelProperty);
            set => SetValue(LabelProperty, value);
        }

        public double Value
        {
            get => (double)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        public string Comment
        {
            get => (string)GetValue(CommentProperty);
            set => SetValue(CommentProperty, value);
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as RangeSliderVSC).UpdateControls();
        }

        private static void OnCommentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            string comment = e.NewValue as string;
            (d as RangeSliderVSC).ToolTip = string.IsNullOrEmpty(comment) ? null : comment;
        }

        private void UpdateControls()
        {
            // F0 shows a whole number and F2 shows two decimals: 3.456 becomes "3" or "3.46".
            ValueText.Text = Value.ToString(_isInteger ? "F0" : "F2");
            double range = Max - Min;
            // A zero range (Min equal to Max) gives fraction 0 instead of dividing by zero, and
            // the clamp keeps out-of-range values set from outside inside the bar. Example: Min 0,
            // Max 10, Value 2.5 and height 200 give a bar 50 high.
            double fraction = range > 0 ? (Value - Min) / range : 0;
            ProgressGrid.Height = Math.Max(0, Math.Min(1, fraction)) * ClickGrid.ActualHeight;
        }

        private void SetClamped(double value)
        {
            value = Math.Max(Min, Math.Min(Max, value));
            Value = _isInteger ? Math.Round(value) : value;
        }

        private void CalcValue(Point clickPos)
        {
            // A grid that is not laid out yet has height 0 and would divide by zero.
            if (ClickGrid.ActualHeight > 0)
            {
                // Y grows downward, so the fraction is taken from the bottom: a click at Y 50 on a
                // grid 200 high gives 0.75, which is 7.5 for the range 0 to 10.
                double fraction = (ClickGrid.ActualHeight - clickPos.Y) / ClickGrid.ActualHeight;
                SetClamped(Min + fraction * (Max - Min));
            }
        }

        private void ClickGrid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            CalcValue(e.GetPosition(ClickGrid));
        }

        private void ClickGrid_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                CalcValue(e.GetPosition(ClickGrid));
            }
        }

        private void UserControl_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            // The step is 1 for whole numbers, otherwise 1% of the range (0.1 for 0 to 10).
            // Math.Sign makes each wheel event move one step whatever the size of Delta.
            double step = _isInteger ? 1 : (Max - Min) / 100;
            SetClamped(Value + Math.Sign(e.Delta) * step);
        }

        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The bar height depends on ClickGrid.ActualHeight, so it is computed again when the
            // size changes.
            UpdateControls();
        }
    }
}
