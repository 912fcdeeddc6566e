/*
 * Password setting editor. PasswordBox.Password cannot be bound, so Value reaches the box through
 * OnValueChanged and the typed text goes back into Value on LostFocus. The bound setting therefore
 * changes when focus leaves the box, not on each keystroke. Comment becomes the tooltip.
 */
using System.Windows;
using System.Windows.Controls;

namespace UIControls.Controls
{
    /// <summary>
    /// Settings editor: label and password box
    /// </summary>
    public partial class PasswordFieldString : UserControl
    {
        public static readonly DependencyProperty LabelProperty =
            DependencyProperty.Register(nameof(Label), typeof(string), typeof(PasswordFieldString), new PropertyMetadata(""));

        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register(nameof(Value), typeof(string), typeof(PasswordFieldString),
                new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged));

        public static readonly DependencyProperty CommentProperty =
            DependencyProperty.Register(nameof(Comment), typeof(string), typeof(PasswordFieldString), new PropertyMetadata(null, OnCommentChanged));

        /// <param name="labelOnTop">the label stands above a full width password box</param>
        public PasswordFieldString(bool labelOnTop)
        {
            InitializeComponent();
            // The DataContext is set on Root, so the inner bindings use this control while its own
            // DataContext serves the outside binding.
            Root.DataContext = this;
            if (labelOnTop)
            {
                // Moves the box under the label into the second row, across both columns.
                Grid.SetRow(ValueBox, 1);
                Grid.SetColumn(ValueBox, 0);
                Grid.SetColumnSpan(ValueBox, 2);
            }
        }

        public string Label
        {
            get => (string)GetValue(LabelProperty);
            set => SetValue(LabelProperty, value);
        }

        public string Value
        {
            get => (string)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        public string Comment
        {
            get => (string)GetValue(CommentProperty);
            set => SetValue(CommentProperty, value);
        }

        // PasswordBox.Password is no dependency property: it is kept in step with Value here
        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            PasswordFieldString field = d as PasswordFieldString;
            // A null Value shows as an empty box.
            string value = e.NewValue as string ?? string.Empty;
            // Skips the assignment when the box already holds the value, as it does after
            // LostFocus has copied the box into Value.
            if (field.ValueBox.Password != value)
            {
                field.ValueBox.Password = value;
            }
        }

        private void ValueBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // The typed text becomes Value only here, when the box loses focus.
            Value = ValueBox.Password;
        }

        private static void OnCommentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // An empty comment sets no tooltip.
            string comment = e.NewValue as string;
            (d as PasswordFieldString).ToolTip = string.IsNullOrEmpty(comment) ? null : comment;
        }
    }
}
