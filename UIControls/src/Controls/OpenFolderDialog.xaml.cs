/*
 * Folder setting editor whose Value binds two-way by default. Browse opens the Windows folder
 * picker, starting at the current folder when it exists, and writes the chosen folder back into
 * Value, which updates the bound setting. Comment becomes the tooltip.
 */
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace UIControls.Controls
{
    /// <summary>
    /// Settings editor for a folder: label, path text box and a button that opens the folder dialog
    /// </summary>
    public partial class OpenFolderDialog : UserControl
    {
        public static readonly DependencyProperty LabelProperty =
            DependencyProperty.Register(nameof(Label), typeof(string), typeof(OpenFolderDialog), new PropertyMetadata(""));

        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register(nameof(Value), typeof(string), typeof(OpenFolderDialog),
                new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly DependencyProperty CommentProperty =
            DependencyProperty.Register(nameof(Comment), typeof(string), typeof(OpenFolderDialog), new PropertyMetadata(null, OnCommentChanged));

        public OpenFolderDialog()
        {
            InitializeComponent();
            // The DataContext is set on Root and not on the control, so the XAML binds to these
            // properties while the control's own DataContext stays free for the outside binding to
            // Value.
            Root.DataContext = this;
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

        private void Browse_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFolderDialog dialog = new Microsoft.Win32.OpenFolderDialog();
            // An empty path or one that no longer exists leaves the dialog at its default folder.
            if (!string.IsNullOrEmpty(Value) && Directory.Exists(Value))
            {
                dialog.InitialDirectory = Value;
            }
            // ShowDialog returns a nullable bool; only true means a folder was picked, and
            // cancelling leaves Value as it was.
            if (dialog.ShowDialog() == true)
            {
                Value = dialog.FolderName;
            }
        }

        private static void OnCommentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // An empty comment sets no tooltip, so no empty tooltip pops up.
            string comment = e.NewValue as string;
            (d as OpenFolderDialog).ToolTip = string.IsNullOrEmpty(comment) ? null : comment;
        }
    }
}
