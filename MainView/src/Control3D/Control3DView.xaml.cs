/*
 * Mirrors the view model's Visual3DChilds collection into the viewport. Whenever the DataContext
 * changes, the handler on the previous collection is removed and its children are taken out of the
 * viewport; the new collection's children are then added and its changes tracked. Later additions
 * and removals are applied by OnChildsChanged from the event's NewItems and OldItems. Mouse wheel
 * and double-click input are passed on to the view model.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Media3D;

namespace MainView.Control3D
{
    /// <summary>
    /// Host of the 3D tiles (DataContext: Control3DViewModel): Viewport3D.Children follow Visual3DChilds,
    /// the mouse wheel goes to ScrollDeltaVM, a double-click to MouseDoubleClickCommand, Framework is the fullscreen tile
    /// </summary>
    public partial class Control3DView : UserControl
    {
        private ObservableCollection<Viewport2DVisual3D> _childs;

        public Control3DView()
        {
            InitializeComponent();
            DataContextChanged += OnDataContextChanged;
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Unsubscribing first stops the old view model's collection from still changing this
            // viewport.
            if (_childs != null)
            {
                _childs.CollectionChanged -= OnChildsChanged;
                foreach (Viewport2DVisual3D child in _childs)
                {
                    viewport.Children.Remove(child);
                }
            }

            // A DataContext that is not a Control3DViewModel leaves the viewport with none of
            // these children.
            _childs = (DataContext as Control3DViewModel)?.Visual3DChilds;

            if (_childs != null)
            {
                _childs.CollectionChanged += OnChildsChanged;
                foreach (Viewport2DVisual3D child in _childs)
                {
                    viewport.Children.Add(child);
                }
            }
        }

        private void OnChildsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Removals run before additions, so a Replace takes out the old tile before inserting
            // the new one.
            if (e.OldItems != null)
            {
                foreach (Viewport2DVisual3D child in e.OldItems)
                {
                    viewport.Children.Remove(child);
                }
            }

            if (e.NewItems != null)
            {
                foreach (Viewport2DVisual3D child in e.NewItems)
                {
                    viewport.Children.Add(child);
                }
            }
        }

        private void OnMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (DataContext is Control3DViewModel vm)
            {
                // Delta is signed: for example, +120 for one standard wheel notch away from the
                // user and -120 toward the user.
                vm.ScrollDeltaVM = e.Delta;
            }
        }

        private void OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            (DataContext as Control3DViewModel)?.MouseDoubleClickCommand.Execute(null);
        }
    }
}
