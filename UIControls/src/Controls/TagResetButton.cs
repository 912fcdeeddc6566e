/*
 * Button that acts as a settings editor for a bool. Label is shown as its Content and Comment as
 * its tooltip. Whether Value is true or false carries no meaning; only the change that each click
 * makes does.
 */
using System.Windows;

namespace UIControls.Controls
{
    /// <summary>
    /// Settings button: each click flips Value, so the bound setting reports a change and its owner resets.
    /// </summary>
    public class TagResetButton : System.Windows.Controls.Button
    {
        public static readonly DependencyProperty LabelProperty =
            DependencyProperty.Register(nameof(Label), typeof(string), typeof(TagResetButton), new PropertyMetadata("", OnLabelChanged));

        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register(nameof(Value), typeof(bool), typeof(TagResetButton),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly DependencyProperty CommentProperty =
            DependencyProperty.Register(nameof(Comment), typeof(string), typeof(TagResetButton), new PropertyMetadata(null, OnCommentChanged));

        public string Label
        {
            get => (string)GetValue(LabelProperty);
            set => SetValue(LabelProperty, value);
        }

        public bool Value
        {
            get => (bool)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        public string Comment
        {
            get => (string)GetValue(CommentProperty);
            set => SetValue(CommentProperty, value);
        }

        protected override void OnClick()
        {
            // Value flips before base.OnClick raises Click, so Click handlers already see the new
            // value.
            Value = !Value;
            base.OnClick();
        }

        private static void OnLabelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as TagResetButton).Content = e.NewValue;
        }

        private static void OnCommentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // An empty comment sets no tooltip.
            string comment = e.NewValue as string;
            (d as TagResetButton).ToolTip = string.IsNullOrEmpty(comment) ? null : comment;
        }
    }
}
