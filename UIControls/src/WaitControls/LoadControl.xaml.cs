/*
 * Shows a load button whose SignalText label reflects the IsChecked, ButtonText and ProgressText
 * dependency properties, and whose ellipse opacity follows mouse hover and press. A change to any
 * of the three properties goes through a change callback into UpdateControls. UpdateControls
 * rewrites the label's text and enabled state from the current values, so the order in which the
 * properties are set does not change the result.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace UIControls.WaitControls
{
    /// <summary>
    /// Interaction logic for LoadControl.xaml
    /// </summary>
    public partial class LoadControl : UserControl
    {
        public static readonly DependencyProperty ButtonTextProperty =
            DependencyProperty.Register(
                "ButtonText",
                typeof(string),
                typeof(LoadControl),
                new PropertyMetadata("Load", OnTextChanged)
            );

        public static readonly DependencyProperty ProgressTextProperty =
            DependencyProperty.Register(
                "ProgressText",
                typeof(string),
                typeof(LoadControl),
                new PropertyMetadata("Loading", OnTextChanged)
            );

        /// <summary>
        /// When true, the label shows ProgressText and is enabled; when false, it shows ButtonText
        /// and is disabled.
        /// </summary>
        public static readonly DependencyProperty IsCheckedProperty =
            DependencyProperty.Register(
                "IsChecked",
                typeof(bool),
                typeof(LoadControl),
                new PropertyMetadata(false, OnCheckedChanged)
            );

        public LoadControl()
        {
            this.InitializeComponent();
            // Sets the unchecked state that UpdateControls would produce, because metadata default
            // values do not raise the change callbacks.
            this.SignalText.IsEnabled = false;
        }

        private static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The properties are registered with LoadControl as their owner, so d is a LoadControl
            // here.
            var control = d as LoadControl;
            control.UpdateControls();
        }

        private static void OnCheckedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as LoadControl;
            control.UpdateControls();
        }


        public string ButtonText
        {
            get => (string)GetValue(ButtonTextProperty);
            set => SetValue(ButtonTextProperty, value);
        }

        public string ProgressText
        {
            get => (string)GetValue(ProgressTextProperty);
            set => SetValue(ProgressTextProperty, value);
        }

        public bool IsChecked
        {
            get => (bool)GetValue(IsCheckedProperty);
            set => SetValue(IsCheckedProperty, value);
        }

        private void UpdateControls()
        {
            if (IsChecked)
            {
                this.SignalText.IsEnabled = true;
                this.SignalText.Text = this.ProgressText;
            }
            else
            {
                this.SignalText.IsEnabled = false;
                this.SignalText.Text = this.ButtonText;
            }
        }
        /// <summary>
        /// The ellipse has three opacity levels: 0.5 at rest, 0.7 under the pointer and 0.9 while
        /// pressed.
        /// </summary>
        private void ButtonEllipse_MouseLeave(object sender, MouseEventArgs e)
        {
            this.ButtonEllipse.Opacity = 0.5;
        }

        private void ButtonEllipse_MouseEnter(object sender, MouseEventArgs e)
        {
            this.ButtonEllipse.Opacity = 0.7;
        }

        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.ButtonEllipse.Opacity = 0.9;
        }

        private void ButtonEllipse_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Releasing returns the ellipse to the hover level, because the pointer is still over
            // it when it raises MouseUp.
            this.ButtonEllipse.Opacity = 0.7;
        }

    }
}
