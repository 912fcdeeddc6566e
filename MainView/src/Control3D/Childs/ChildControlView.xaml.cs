/*
 * A WPF view that hosts one panel inside the 3D scene, with a ChildControlViewModel as its
 * DataContext. Its content is swapped through SetContent, which also copies the content's
 * IDisplayViewModel into the view model. Whenever the grid's visibility changes, it checks whether
 * the grid's on-screen bounds lie fully inside the main window and stores the result as
 * IsControlVisible. Dragging with the left button moves Display-type panels in X and Y, and the
 * wheel moves them in Z. Double-click, enter and leave are forwarded to the view model's commands.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MainView.Control3D.Childs
{
    /// <summary>
    /// Interaktionslogik für ChildControlView.xaml
    /// </summary>
    public partial class ChildControlView : UserControl
    {
        /// <summary>
        /// Set on every mouse down and read by every later MouseMove, so each move event applies
        /// the whole distance since the press, not the step since the last event.
        /// </summary>
        Point _mouseDownPoint; 
        public ChildControlView()
        {
            InitializeComponent();
            DataContext = new ChildControlViewModel();
            mainGrid.IsVisibleChanged += OnVisibleChanged;
        }

        /// <summary>
        /// Runs on the grid's IsVisibleChanged only, so moving or resizing the window without a
        /// visibility change leaves IsControlVisible at its last value.
        /// </summary>
        void OnVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            UpdateVisibility();

        }
        void UpdateVisibility()
        {          
            if (this.DataContext is ChildControlViewModel childModel)
            {
                childModel.IsControlVisible = IsUserVisible();
            }         
        }

        /// <summary>
        /// Returns true only when both the top-left and bottom-right corners of the grid, mapped
        /// into the main window, lie inside the window's client size. Partly clipped panels
        /// therefore count as not visible.
        /// </summary>
        public bool IsUserVisible()
        {
            Grid element = mainGrid;
            FrameworkElement container = App.Current.MainWindow;
           
            if (!element.IsVisible)
            {
                return false;
            }

            // Get the element's bounding rectangle relative to the container's
            Rect bounds;
            try
            {
                bounds = element.TransformToAncestor(container)
                              .TransformBounds(new Rect(0.0, 0.0, element.ActualWidth, element.ActualHeight));
            }
            catch (InvalidOperationException)
            {
                // inside a Viewport2DVisual3D the window is no 2D ancestor
                return false;
            }
            Rect rect = new Rect(0.0, 0.0, container.ActualWidth, container.ActualHeight);

            // Check if the element is within the container's bounds
            return rect.Contains(bounds.TopLeft) && rect.Contains(bounds.BottomRight);
        }

        /// <summary>
        /// A null argument clears the shown content but leaves ContentViewModel pointing at the
        /// previous content's view model. If the content's DataContext is not an IDisplayViewModel,
        /// ContentViewModel becomes null.
        /// </summary>
        public void SetContent(UserControl userControl)
        {
            ContentUserCtrl.Content = userControl;
            ChildControlViewModel childModel = this.DataContext as ChildControlViewModel;
            if (userControl!= null)
            {
                childModel.ContentViewModel = userControl.DataContext as Lib.ViewModel.Interfaces.IDisplayViewModel;
            }
        }

        private void UserControl_MouseMove(object sender, MouseEventArgs e)
        {
            if (Mouse.LeftButton == MouseButtonState.Pressed)
            {
                ChildControlViewModel childModel = this.DataContext as ChildControlViewModel;
                if (childModel != null)
                {
                    // Only panels of type Display can be dragged; for other types the event is
                    // still marked handled.
                    if(childModel.Identifier.Type == Structures.eDisplayTypes.Display)
                    {
                        if (childModel != null)
                        {
                            Point drag_Point = _mouseDownPoint;

                            FrameworkElement ctrl = sender as FrameworkElement;
                            Point pointToWindow = e.GetPosition(ctrl);

                            // X is negated and Y is not, because screen Y grows downward while 3D
                            // Y grows upward. For example, a press at (50,50) and a current point
                            // of (150,150) give xOffset (50-150)*-0.001 = 0.1 and yOffset
                            // -100*0.001 = -0.1, moving the panel right and down.
                            double xOffset = (drag_Point.X - pointToWindow.X) * -0.001;
                            double yOffset = (drag_Point.Y - pointToWindow.Y) * 0.001;


                            childModel.MoveControlXY(xOffset, yOffset, 0);
                        }
                    }
                   
                }
                // Marked handled whenever the left button is down, even when no move happened, so
                // parents do not also process the drag.
                e.Handled = true;
            }
        }

        private void UserControl_MouseDown(object sender, MouseButtonEventArgs e)
        {
            FrameworkElement ctrl = sender as FrameworkElement;
            _mouseDownPoint = e.GetPosition(ctrl);
        }

        private void OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            (DataContext as ChildControlViewModel)?.MouseDoubleClick.Execute(null);
        }

        private void OnMouseEnter(object sender, MouseEventArgs e)
        {
            (DataContext as ChildControlViewModel)?.MouseEnter.Execute(null);
        }

        private void OnMouseLeave(object sender, MouseEventArgs e)
        {
            (DataContext as ChildControlViewModel)?.MouseLeave.Execute(null);
        }

        private void child_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            ChildControlViewModel childModel = this.DataContext as ChildControlViewModel;
            if (childModel != null)
            {
                if (childModel.Identifier.Type == Structures.eDisplayTypes.Display)
                {
                    // One standard wheel notch of 120 gives a Z step of 0.6. The step is dropped
                    // when MoveControlXY would bring Z to zero or above.
                    childModel.MoveControlXY(0, 0, e.Delta / 200d);
                }
            }
        }
    }
}
