/*
 * A horizontal slider without percentage text: Selected, also reachable as Value, is drawn as a
 * filled bar across BgGrid. Pressing or dragging with the left button sends the pointer's X
 * position through CalcSelected, which maps it into the range Min to Max. Each change to Min, Max
 * or Selected, and each resize, converts the value back into a bar width.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace UIControls.Sliders
{
    /// <summary>
    /// Interaction logic for RangeSliderH2.xaml
    /// </summary>
    public partial class RangeSliderH2
    {
        /// <summary>
        /// Counts instances constructed and not yet finalized.
        /// </summary>
        private static int count = 0;

        public static readonly DependencyProperty LabelProperty = DependencyProperty.Register(
            nameof(Label), typeof(string),
            typeof(RangeSliderH2), new FrameworkPropertyMetadata("Unnamed Label"));

        public string Label
        {
            get { return (string)GetValue(LabelProperty); }
            set { SetValue(LabelProperty, value); }
        }

        public static readonly DependencyProperty MinProperty = DependencyProperty.Register(
            nameof(Min), typeof(int),
            typeof(RangeSliderH2), new FrameworkPropertyMetadata(0, OnSelectedChanged));

        public int Min
        {
            get { return (int)GetValue(MinProperty); }
            set { SetValue(MinProperty, value); }
        }

        public static readonly DependencyProperty MaxProperty = DependencyProperty.Register(
            nameof(Max), typeof(int),
            typeof(RangeSliderH2), new FrameworkPropertyMetadata(100, OnSelectedChanged));

        public int Max
        {
            get { return (int)GetValue(MaxProperty); }
            set { SetValue(MaxProperty, value); }
        }


        public static readonly DependencyProperty SelectedProperty = DependencyProperty.Register(
            nameof(Selected), typeof(int), typeof(RangeSliderH2),
            new PropertyMetadata(0, OnSelectedChanged));

        public int Selected
        {
            get { return (int)GetValue(SelectedProperty); }
            set { SetValue(SelectedProperty, value); }
        }

        /// <summary>
        /// Alias of Selected backed by the same property, so bindings to either see one value and
        /// fire the same callback.
        /// </summary>
        public int Value
        {
            get { return (int)GetValue(SelectedProperty); }
            set { SetValue(SelectedProperty, value); }
        }



        public RangeSliderH2()
        {
            this.InitializeComponent();
            this.Root.DataContext = this;

            count++;
        }

        ~RangeSliderH2()
        {
            count--;
        }


        private double MaxPix
        {
            get { return BgGrid.ActualWidth; }
        }

        private double MinPix
        {
            get { return 0; }
        }




        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Recompute the bar because MaxPix tracks the rendered width.
            OnSelectedChanged();
        }

        private static void OnSelectedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as RangeSliderH2).OnSelectedChanged();
        }

        private void OnSelectedChanged()
        {
            // Selected 25 in the range 0 to 100 on a 400 px track gives 25% and a 100 px bar. When
            // Max equals Min the result is NaN or infinity, and SetControls returns early.
            var percentage = (Selected - Min) * 100d / (Max - Min);
            var posInPix = MaxPix * percentage / 100;
            SetControls(posInPix);
        }


        private void SetControls(double clickPosX)
        {
            // Rejects positions that aren't a usable width, leaving the bar as it was.
            if (double.IsInfinity(clickPosX) || double.IsNaN(clickPosX) || clickPosX < 0) { return; }


            ProgressGrid.Width = clickPosX;
        }





        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            var clickPos = Mouse.GetPosition(BgGrid);
            CalcSelected(clickPos);
        }

        private void CalcSelected(Point clickPos)
        {
            // Click X is taken as a share of the track width, scaled into the range and rounded: X
            // 120 on a 400 px track with 0 to 100 gives 30.
            var percentage = clickPos.X * 100 / MaxPix;
            Selected = (int)Math.Round(percentage * (Max - Min) / 100 + Min);
        }

        private void Root_MouseMove(object sender, MouseEventArgs e)
        {
            // Only moving with the left button held updates the value, so plain hovering leaves it
            // alone.
            if (Mouse.LeftButton == MouseButtonState.Pressed)
            {
                var clickPos = Mouse.GetPosition(BgGrid);
                CalcSelected(clickPos);
            }
        }

        private void UserControl_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Ignored
        }

    }
}
