/*
 * A vertical slider that draws Value, between Min and Max, as a filled bar whose height follows
 * the value. Pressing or dragging with either mouse button maps the pointer's Y position into a
 * value, inverted so that the top gives Max. The wheel steps the value within bounds. Each change
 * to Min, Max or Value, and each resize, runs OnSelectedChanged to turn the value back into a bar
 * height, and hovering dims the bar.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace UIControls.Sliders
{
    /// <summary>
    /// Interaction logic for RangeSliderV.xaml
    /// </summary>
    public partial class RangeSliderV
    {
        /// <summary>
        /// Counts instances constructed and not yet finalized.
        /// </summary>
        private static int count = 0;

        public static readonly DependencyProperty LabelProperty = DependencyProperty.Register(
            nameof(Label), typeof(string),
            typeof(RangeSliderV), new FrameworkPropertyMetadata("Unnamed Label"));

        public string Label
        {
            get { return (string)GetValue(LabelProperty); }
            set { SetValue(LabelProperty, value); }
        }

        public static readonly DependencyProperty MinProperty = DependencyProperty.Register(
            nameof(Min), typeof(int),
            typeof(RangeSliderV), new FrameworkPropertyMetadata(0, OnSelectedChanged));

        public int Min
        {
            get { return (int)GetValue(MinProperty); }
            set { SetValue(MinProperty, value); }
        }

        public static readonly DependencyProperty MaxProperty = DependencyProperty.Register(
            nameof(Max), typeof(int),
            typeof(RangeSliderV), new FrameworkPropertyMetadata(0, OnSelectedChanged));

        public int Max
        {
            get { return (int)GetValue(MaxProperty); }
            set { SetValue(MaxProperty, value); }
        }


        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            nameof(Value), typeof(int), typeof(RangeSliderV),
            new PropertyMetadata(0, OnSelectedChanged));

        public int Value
        {
            get { return (int)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }



        public RangeSliderV()
        {
            this.InitializeComponent();
            this.Root.DataContext = this;

            count++;
        }

        ~RangeSliderV()
        {
            count--;
        }


        private double MaxPix
        {
            // Track length in pixels, taken from ClickGrid's rendered height.
            get { return ClickGrid.ActualHeight; }
        }

        private double MinPix
        {
            get { return 0; }
        }




        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            OnSelectedChanged();
        }

        private static void OnSelectedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as RangeSliderV).OnSelectedChanged();
        }

        private void OnSelectedChanged()
        {
            // Value 5 in the range 0 to 20 gives 25%, so on a 200 px track the bar is 50 px tall.
            // When Max equals Min the result is NaN or infinity, and SetControls returns early.
            var percentage = (Value - Min) * 100d / (Max - Min);
            var posInPix = MaxPix * percentage / 100;
            SetControls(posInPix);
        }


        private void SetControls(double clickPosY)
        {
            if (double.IsInfinity(clickPosY) || double.IsNaN(clickPosY) || clickPosY < 0) { return; }


            ProgressGrid.Height = clickPosY;
        }





        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            var clickPos = Mouse.GetPosition(BgGrid);
            CalcSelected(clickPos);
        }

        private void CalcSelected(Point clickPos)
        {
            // Y grows downward, so the distance from the bottom is used: Y 50 on a 200 px track
            // gives 75%, and with 0 to 20 that rounds to 15.
            var percentage = (MaxPix - clickPos.Y) * 100 / MaxPix;
            Value = (int)Math.Round(percentage * (Max - Min) / 100 + Min);
        }

        private void Root_MouseMove(object sender, MouseEventArgs e)
        {
            // Either button held while moving drags the value; plain hovering changes nothing.
            if (Mouse.LeftButton == MouseButtonState.Pressed || Mouse.RightButton == MouseButtonState.Pressed)
            {
                var clickPos = Mouse.GetPosition(BgGrid);
                CalcSelected(clickPos);
            }
        }

        private void UserControl_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            // A delta of 120 gives 1.2, truncated to 1, and -120 gives -1; deltas smaller than 100
            // either way give 0. The sum is clamped to the range Min to Max.
            Value = Math.Max(Min, Math.Min(Max, Value + (int)(e.Delta/100d)));
        }

        private void UserControl_MouseEnter(object sender, MouseEventArgs e)
        {
            // Dimmed while the pointer is over the control and restored to full opacity on leave.
            ProgressGrid.Opacity = 0.7;
        }

        private void UserControl_MouseLeave(object sender, MouseEventArgs e)
        {
            ProgressGrid.Opacity = 1;
        }
    }
}
