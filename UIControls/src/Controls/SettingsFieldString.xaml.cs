/*
 * Text setting editor: a label and a text box bound two-way to Value through Root's DataContext.
 * Comment becomes the tooltip, and labelOnTop moves the box to a second row spanning both columns
 * for long texts.
 */
using System.Windows;
using System.Windows.Controls;

namespace UIControls.Controls
{
    /// <summary>
    /// Settings editor: label and text box
    /// </summary>
    public partial class SettingsFieldString : UserControl
    {
        public static readonly DependencyProperty LabelProperty =
            DependencyProperty.Register(nameof(Label), typeof(string), typeof(SettingsFieldString), new PropertyMetadata(""));

        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register(nameof(Value), typeof(string), typeof(SettingsFieldString),
                new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly DependencyProperty CommentProperty =
            DependencyProperty.Register(nameof(Comment), typeof(string), typeof(SettingsFieldString), new PropertyMetadata(null, OnCommentChanged));

        /// <param name="labelOnTop">the label stands above a full width text box (long texts)</param>
        public SettingsFieldString(bool labelOnTop)
        {
            InitializeComponent();
            // The DataContext is set on Root and not on the control, so the outside binding to
            // Value keeps the control's own DataContext.
            Root.DataContext = this;
            if (labelOnTop)
            {
                // Puts the box below the label in row 1, across both columns.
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

        private static void OnCommentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // An empty comment sets no tooltip rather than an empty one.
            string comment = e.NewValue as string;
            (d as SettingsFieldString).ToolTip = string.IsNullOrEmpty(comment) ? null : comment;
        }
    }
}
