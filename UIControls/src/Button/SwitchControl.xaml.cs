/*
 * A clickable on/off switch control. A mouse press on the root grid flips the Value dependency
 * property. Its change callback, a resize and the mouse leaving all run UpdateControls, which
 * moves and recolours the indicator border. Hovering recolours the border until the mouse leaves.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace UIControls.Button
{

    /// <summary>
    /// Interaction logic for SwitchControl.xaml
    /// </summary>
    public partial class SwitchControl : UserControl
    {

        public string Label
        {
            get => (string)GetValue(LabelProperty);
            set => SetValue(LabelProperty, value);
        }


        // Using a DependencyProperty as the backing store for Label.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty LabelProperty =
            DependencyProperty.Register(
                nameof(Label),
                typeof(string),
                typeof(SwitchControl),
                new FrameworkPropertyMetadata("Unnamed Label"));

        public bool Value
        {
            get => (bool)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }


        // Using a DependencyProperty as the backing store for Value.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register(
                "Value",
                typeof(bool),
                typeof(SwitchControl),
                new PropertyMetadata(false, new PropertyChangedCallback(OnValueChanged)));

        public SwitchControl()
        {
            InitializeComponent();

            // Only Root gets this control as its data context, so XAML inside it can bind to Label
            // and Value while the UserControl keeps the DataContext inherited from its parent.
            Root.DataContext = this;
        }

        /// <summary>
        /// Runs for each actual change of Value, whether from a click, a binding or code. Setting
        /// the same value does not call it.
        /// </summary>
        private static void OnValueChanged(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            (d as SwitchControl).UpdateControls();
        }

        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // The setter raises OnValueChanged, which updates the visuals.
            this.Value = !this.Value;
        }


        private void UpdateControls()
        {
            // With Value true, the border uses ActiveBrush and moves right. With false, it uses
            // ButtonForegroundBrush and moves left.
            if (Value == true)
            {
                SignalBorder.Background = (System.Windows.Media.Brush)Resources["ActiveBrush"];
                SignalBorder.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
            }
            else
            {
                SignalBorder.Background = (System.Windows.Media.Brush)Resources["ButtonForegroundBrush"];
                SignalBorder.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            }
        }

        /// <summary>
        /// The default false never raises OnValueChanged, so the first layout pass applies the
        /// initial look here.
        /// </summary>
        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e) => UpdateControls();

        private void Root_MouseEnter(object sender, MouseEventArgs e)
        {
            // Only the colour changes on hover, so the alignment still shows Value.
            SignalBorder.Background = (System.Windows.Media.Brush)Resources["ActivePanelBackgroundBrush"];
        }

        private void Root_MouseLeave(object sender, MouseEventArgs e)
        {
            UpdateControls();
        }
    }
}
