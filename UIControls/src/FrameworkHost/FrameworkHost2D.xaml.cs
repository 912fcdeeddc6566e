/*
 * Hosts a collection of framework elements, keeps a near-square column and row count for laying
 * them out, and tracks the selected one. Assigning Frameworks runs SourceChanged, which moves the
 * change subscription to the new collection and sizes the grid at once. Later adds and removes
 * resize it through CollectionChanged.
 */
namespace UIControls.FrameworkHost
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;

    /// <summary>
    /// Interaction logic for FrameworkHost2D.xaml
    /// </summary>
    public partial class FrameworkHost2D : UserControl
    {
        public static readonly DependencyProperty ItemColumnsProperty =
            DependencyProperty.Register("ItemColumns", typeof(int), typeof(FrameworkHost2D), new FrameworkPropertyMetadata(0));

        public static readonly DependencyProperty ItemRowsProperty =
            DependencyProperty.Register("ItemRows", typeof(int), typeof(FrameworkHost2D), new FrameworkPropertyMetadata(0));

        public int ItemColumns
        {
            get => (int)GetValue(ItemColumnsProperty);
            set => SetValue(ItemColumnsProperty, value);
        }

        public int ItemRows
        {
            get => (int)GetValue(ItemRowsProperty);
            set => SetValue(ItemRowsProperty, value);
        }

        public static readonly DependencyProperty SelectedProperty =
            DependencyProperty.Register("Selected", typeof(FrameworkElement), typeof(FrameworkHost2D), new FrameworkPropertyMetadata(null));

        public FrameworkElement Selected
        {
            get => (FrameworkElement)GetValue(SelectedProperty);
            set => SetValue(SelectedProperty, value);
        }

        public static readonly DependencyProperty FrameworksProperty =
            DependencyProperty.Register("Frameworks", typeof(ObservableCollection<FrameworkElement>),
                typeof(FrameworkHost2D), new PropertyMetadata(null, SourceChanged));

        /// <summary>
        /// The old collection is detached so it no longer resizes this host. Removing before adding
        /// keeps a single subscription if the same collection is set again. The direct call with
        /// null args sizes the grid for items already present.
        /// </summary>
        private static void SourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            FrameworkHost2D host = d as FrameworkHost2D;
            ObservableCollection<FrameworkElement> oldFrameworks = e.OldValue as ObservableCollection<FrameworkElement>;
            if (oldFrameworks != null)
            {
                oldFrameworks.CollectionChanged -= host.CollectionChanged;
            }

            if (host.Frameworks != null)
            {
                host.Frameworks.CollectionChanged -= host.CollectionChanged;
                host.Frameworks.CollectionChanged += host.CollectionChanged;
                host.CollectionChanged(host.Frameworks, null);
            }
        }

        private void CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // The rounded square root picks the shape. 5 items give root 2, and 5 > 4, so the grid
            // is 3 columns by 2 rows. 3 items give a 2 by 2 grid, and none give 0 by 0. Because
            // round(sqrt(n)) exceeds sqrt(n) - 0.5, n never passes root*root+root, so one branch
            // always applies.
            int root = (int)Math.Round(Math.Sqrt(Frameworks.Count));
            if (Frameworks.Count <= root * root)
            {
                ItemColumns = root;
                ItemRows = root;
            }
            else if (Frameworks.Count <= (root+1) * root)
            {
                ItemColumns = root + 1;
                ItemRows = root;
            }
        }

        public ObservableCollection<FrameworkElement> Frameworks
        {
            get => (ObservableCollection<FrameworkElement>)GetValue(FrameworksProperty);
            set => SetValue(FrameworksProperty, value);
        }

        public FrameworkHost2D()
        {
            InitializeComponent();
            // Setting the property runs SourceChanged, so the host starts subscribed with a 0 by 0
            // grid.
            Frameworks = new ObservableCollection<FrameworkElement>();
            // Bindings inside MainGrid resolve against this control's properties.
            MainGrid.DataContext = this;
        }

        private void ListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                FrameworkElement item = e.AddedItems[0] as FrameworkElement;
                Selected = item;
            }
            else
            {
                // A cleared selection falls back to the first element. If the collection is empty,
                // Selected keeps its previous value.
                if (Frameworks.Count > 0)
                    Selected = Frameworks[0];
            }
        }
    }
}
