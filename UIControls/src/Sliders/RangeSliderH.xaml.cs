/*
 * A horizontal slider that maps an integer Selected between Min and Max onto the width of BgGrid.
 * A click turns the pointer's X position into a value. Any change to Min, Max or Selected, and any
 * resize, runs OnSelectedChanged, which converts the value back into pixels and passes them to
 * SetControls. SetControls sizes the filled bar and places the percentage text at its edge, and
 * two arrow handlers step the value by one within bounds.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace UIControls.Sliders
{
    /// <summary>
    /// Interaction logic for RangeSliderH.xaml
    /// </summary>
    public partial class RangeSliderH
    {
        /// <summary>
        /// Incremented by each constructor and decremented by the finalizer, so it counts instances
        /// not yet collected.
        /// </summary>
        private static int count = 0;

        public static readonly DependencyProperty LabelProperty = DependencyProperty.Register(
            nameof(Label), typeof(string),
            typeof(RangeSliderH), new FrameworkPropertyMetadata("Unnamed Label"));

        public string Label
        {
            get { return (string)GetValue(LabelProperty); }
            set { SetValue(LabelProperty, value); }
        }

        public static readonly DependencyProperty MinProperty = DependencyProperty.Register(
            nameof(Min), typeof(int),
            typeof(RangeSliderH), new FrameworkPropertyMetadata(0, OnSelectedChanged));

        public int Min
        {
            get { return (int)GetValue(MinProperty); }
            set { SetValue(MinProperty, value); }
        }

        public static readonly DependencyProperty MaxProperty = DependencyProperty.Register(
            nameof(Max), typeof(int),
            typeof(RangeSliderH), new FrameworkPropertyMetadata(0, OnSelectedChanged));

        public int Max
        {
            get { return (int)GetValue(MaxProperty); }
            set { SetValue(MaxProperty, value); }
        }


        public static readonly DependencyProperty SelectedProperty = DependencyProperty.Register(
            nameof(Selected), typeof(int), typeof(RangeSliderH),
            new PropertyMetadata(0, OnSelectedChanged));

        public int Selected
        {
            get { return (int)GetValue(SelectedProperty); }
            set { SetValue(SelectedProperty, value); }
        }



        public RangeSliderH()
        {
            this.InitializeComponent();
            this.Root.DataContext = this;

            count++;
        }

        ~RangeSliderH()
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




        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            var clickPos = Mouse.GetPosition(BgGrid);
            // With BgGrid 200 px wide, a click at X 50 gives 25%; with Min 0 and Max 40 that
            // rounds to 10.
            var percentage = clickPos.X * 100 / MaxPix;
            Selected = (int)Math.Round(percentage * (Max - Min) / 100 + Min);
        }

        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // MaxPix follows the rendered width, so the bar must be recomputed whenever the
            // control is resized.
            OnSelectedChanged();
        }

        private static void OnSelectedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as RangeSliderH).OnSelectedChanged();
        }

        private void OnSelectedChanged()
        {
            // Inverse of the click mapping: Selected 30 with Min 10 and Max 50 gives 50%, or 150
            // px on a 300 px track. When Max equals Min, as with both defaults of 0, this yields
            // NaN or infinity and SetControls returns early.
            var percentage = (Selected- Min)*100d / (Max-Min);
            var posInPix=MaxPix * percentage / 100;
            SetControls(posInPix);
        }


        private void SetControls(double clickPosX)
        {
            if (double.IsInfinity(clickPosX) || double.IsNaN(clickPosX) || clickPosX<0) { return; }


            ProgressGrid.Width = clickPosX;
            // If the text container fits inside the filled part, the text is right-aligned to the
            // bar's end and drawn black; otherwise it starts at the bar's end and is drawn white.
            if (PercTextGrid.ActualWidth < clickPosX)
            {
                var offset = clickPosX - PercText.ActualWidth;
                PercTextGrid.Margin = new Thickness(offset, 0, 8, 0);
                PercText.Foreground = Brushes.Black;
            }
            else
            {
                PercTextGrid.Margin = new Thickness(clickPosX, 0, 8, 0);
                PercText.Foreground = Brushes.White;
            }
        }

        private void Grid_MouseDown_Right(object sender, MouseButtonEventArgs e)
        {
            // Steps by one but never past Max; the left handler below mirrors this against Min.
            if (Selected<Max) { Selected += 1; }
        }

        private void Path_MouseDown_Left(object sender, MouseButtonEventArgs e)
        {
            if (Selected > Min) { Selected -= 1; }
        }
    }
}
