/*
 * A numeric stepper control whose integer Value is shown in ValueText and moved by a fixed
 * increment when the decrease or increase parts are pressed. Every change to Value, whether from a
 * click or a binding, passes through OnValueChanged to refresh the text. Hovering the borders
 * swaps their background between two resource brushes.
 */
using System.Windows;
using System.Windows.Input;

namespace UIControls.Selection
{
    /// <summary>
    /// Interaction logic for IntSelector.xaml
    /// </summary>
    public partial class IntSelector
    {
        /// <summary>
        /// Step size given at construction; a negative value swaps what the two buttons do.
        /// </summary>
        int _increment;

        public IntSelector(int increment)
        {
            InitializeComponent();
            // The change callback doesn't run for the registered default of 2, so the text is
            // filled here once.
            ValueText.Text = Value.ToString();

            _increment = increment;
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var n = d as IntSelector;
            n.ValueText.Text = n.Value.ToString();
        }

        public static readonly DependencyProperty LabelProperty = DependencyProperty.Register(
            nameof(Label), typeof(string),
            typeof(IntSelector), new FrameworkPropertyMetadata("Unnamed Label"));

        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            nameof(Value), typeof(int), typeof(IntSelector),
            new PropertyMetadata(2, OnValueChanged));


        public string Label
        {
            get { return (string)GetValue(LabelProperty); }
            set { SetValue(LabelProperty, value); }
        }

        public int Value
        {
            get { return (int)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        private void ComboBox_Selected(object sender, RoutedEventArgs e)
        {
            
        }

        private void Decrease_MouseDown(object sender, MouseButtonEventArgs e)
        {
            var newValue = Value - _increment;
            // Keeps Value at 1 or above and ignores zero steps: with Value 2 and increment 2 the
            // result 0 is rejected, so Value stays 2.
            if (newValue > 0 && newValue != Value) { Value = newValue; }
        }

        private void Increase_MouseDown(object sender, MouseButtonEventArgs e)
        {
            var newValue = Value + _increment;
            // An unchecked sum that wraps past int.MaxValue turns negative and is rejected by the
            // same test.
            if (newValue > 0 && newValue != Value) { Value = newValue; }
        }

        private void Border_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            LeftBorder.Background = (Resources["ActiveBrush"]) as System.Windows.Media.Brush;
            RightBorder.Background = (Resources["ActiveBrush"]) as System.Windows.Media.Brush;
        }

        private void Border_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            LeftBorder.Background = (Resources["ForegroundBrush"]) as System.Windows.Media.Brush;
            RightBorder.Background = (Resources["ForegroundBrush"]) as System.Windows.Media.Brush;
        }
    }
}
