/*
 * Shows a list of resolutions in ResolutionBox and keeps it in step with the two-way Selected
 * value. Setting Resolutions or Selected runs ShowSelected, which selects the first list item
 * whose Width and Height equal those of Selected, or nothing if none does. A choice the user makes
 * in the box is written back to Selected, and _isUpdating keeps selections made by code from being
 * written back.
 */
using System.Collections;
using System.Windows;
using System.Windows.Controls;

namespace Connection.Controls.ResolutionSelection
{
    /// <summary>
    /// Picks one of a camera's resolutions (objects with Width and Height, e.g. the ONVIF VideoResolution).
    /// The current resolution is found in the list by its size, since it is another object than the list's items.
    /// </summary>
    public partial class ResolutionSelectionControl : UserControl
    {
        /// <summary>
        /// Set only while ShowSelected changes SelectedItem; without it Selected would be replaced
        /// by the matching list item, usually another object, and OnSelectedChanged would run
        /// again.
        /// </summary>
        private bool _isUpdating;

        public static readonly DependencyProperty LabelProperty =
            DependencyProperty.Register(nameof(Label), typeof(string), typeof(ResolutionSelectionControl), new PropertyMetadata(""));

        public static readonly DependencyProperty ResolutionsProperty =
            DependencyProperty.Register(nameof(Resolutions), typeof(IEnumerable), typeof(ResolutionSelectionControl),
                new PropertyMetadata(null, OnResolutionsChanged));

        public static readonly DependencyProperty SelectedProperty =
            DependencyProperty.Register(nameof(Selected), typeof(object), typeof(ResolutionSelectionControl),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectedChanged));

        public ResolutionSelectionControl()
        {
            InitializeComponent();
            // The DataContext goes on the inner Root, not on the control, so bindings a parent
            // sets on Label, Resolutions or Selected still resolve against the parent's
            // DataContext.
            Root.DataContext = this;
        }

        public string Label
        {
            get => (string)GetValue(LabelProperty);
            set => SetValue(LabelProperty, value);
        }

        public IEnumerable Resolutions
        {
            get => (IEnumerable)GetValue(ResolutionsProperty);
            set => SetValue(ResolutionsProperty, value);
        }

        public object Selected
        {
            get => GetValue(SelectedProperty);
            set => SetValue(SelectedProperty, value);
        }

        private static void OnResolutionsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ResolutionSelectionControl control = d as ResolutionSelectionControl;
            // The box gets the items directly, and a null value empties it; the selection is
            // matched again because the old item may not be in the new list.
            control.ResolutionBox.ItemsSource = e.NewValue as IEnumerable;
            control.ShowSelected();
        }

        private static void OnSelectedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ResolutionSelectionControl).ShowSelected();
        }

        private void ShowSelected()
        {
            object found = null;
            if (Selected != null && Resolutions != null)
            {
                foreach (object item in Resolutions)
                {
                    if (IsSameSize(item, Selected))
                    {
                        found = item;
                        break;
                    }
                }
            }
            _isUpdating = true;
            ResolutionBox.SelectedItem = found;
            _isUpdating = false;
        }

        /// <summary>
        /// Example: a list item 1280x720 matches any other object with Width 1280 and Height 720.
        /// Values go through object.Equals, so an int 1280 does not match a long 1280, and an item
        /// without Width or Height matches only an equal object.
        /// </summary>
        private static bool IsSameSize(object a, object b)
        {
            if (Equals(a, b))
            {
                return true;
            }
            object width = GetProperty(a, "Width");
            object height = GetProperty(a, "Height");
            return width != null && height != null && Equals(width, GetProperty(b, "Width")) && Equals(height, GetProperty(b, "Height"));
        }

        private static object GetProperty(object o, string name)
        {
            return o?.GetType().GetProperty(name)?.GetValue(o);
        }

        /// <summary>
        /// A null SelectedItem, as when no match is found or the items are replaced, leaves
        /// Selected unchanged.
        /// </summary>
        private void ResolutionBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!_isUpdating && ResolutionBox.SelectedItem != null)
            {
                Selected = ResolutionBox.SelectedItem;
            }
        }
    }
}
