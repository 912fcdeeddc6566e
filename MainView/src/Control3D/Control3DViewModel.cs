/*
 * Manages the 3D scene's child panels, keeping each Viewport2DVisual3D paired with its
 * ChildControlViewModel in ViewPort3DAndViewModels and mirrored in the observable Visual3DChilds.
 * Panels are added, removed, shifted, rotated about a point or set spinning by replacing their
 * Transformation3D. Fullscreen works by taking a panel's content out of its ChildControlView and
 * exposing it as Framework. ExitFullScreen later puts it back using the size and child saved by
 * SetFullScreen, so the two must run in that order. Mouse input arrives through commands and is
 * passed on as events.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Media;
using Lib.SystemComponentModel;
using System.Windows.Input;
using Lib.Command;
using System.Windows.Media.Media3D;
using System.Windows.Media.Animation;
using MainView.Control3D.Childs;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Controls.Primitives;
using MainView.Controls.Display;
using Logger;
using MainView.Helper;
using MainView.Control3D.Structures;

namespace MainView.Control3D
{
    public class Control3DViewModel : InotifyBase
    {

        double _selectedWidth;
        double _selectedHeight;
        /// <summary>
        /// Written only by SetFullScreen and read by ExitFullScreen to know where to return the
        /// content.
        /// </summary>
        private ChildControlView _currentChildControl;
        public List<ViewPort3DAndViewModel> ViewPort3DAndViewModels { get; set; }

        ObservableCollection<Viewport2DVisual3D> _Visual3DChilds;
        public ObservableCollection<Viewport2DVisual3D> Visual3DChilds
        {
            get { return _Visual3DChilds; }
            set
            {
                _Visual3DChilds = value;
                NotifyPropertyChanged(nameof(Visual3DChilds));
            }
        }

        public event EventHandler<MouseActionArgs> MouseWheelEvent;
        double _ScrollDelta;
        /// <summary>
        /// The wheel delta is forwarded to MouseWheelEvent listeners, with a null sender, only
        /// while front view is off.
        /// </summary>
        public double ScrollDeltaVM
        {
            get
            {
                return _ScrollDelta;
            }
            set
            {
                _ScrollDelta = value;
                if(MouseWheelEvent != null && !FrontViewEnabled)
                {
                    MouseWheelEvent(null, new MouseActionArgs() { ScrollDelta = value });
                }
                NotifyPropertyChanged(nameof(ScrollDeltaVM));
            }

        }

        public event EventHandler<MouseActionArgs> MouseMoveEvent;
        public event EventHandler<MouseActionArgs> MouseDownEvent;
        public event EventHandler<MouseActionArgs> MouseDoubleClickEvent;

        UserControl _framework;
        public UserControl Framework
        {
            get { return _framework; }
            set
            {
                _framework = value;
                NotifyPropertyChanged(nameof(Framework));
            }
        }

        public event EventHandler<FullScreenChangedEventArgs> FullScreenChangedEvent;
        bool _frontViewEnabled;
        /// <summary>
        /// The setter raises FullScreenChangedEvent on every assignment, even when the value is
        /// unchanged.
        /// </summary>
        public bool FrontViewEnabled
        {
            get { return _frontViewEnabled; }
            set
            {
                _frontViewEnabled = value;
                if (FullScreenChangedEvent != null)
                {
                    FullScreenChangedEvent(this, new FullScreenChangedEventArgs() { IsFullScreen = value });
                }
                NotifyPropertyChanged(nameof(FrontViewEnabled));
            }

        }

        public event EventHandler<bool> SetFullScreenEvent;

        Visibility _visibility;
        public Visibility Visibility
        {
            get { return _visibility; }
            set
            {
                _visibility = value;
                NotifyPropertyChanged(nameof(Visibility));
            }
        }

        public Control3DViewModel()
        {
            ViewLoaded = new RelayCommand(ViewIsInitializedCommand);
            MouseDown = new RelayCommand(MouseDownCommand);
            MouseMove = new RelayCommand(MouseMoveCommand);
            MouseDoubleClickCommand = new RelayCommand(MouseDoubleClick);
            SizeChangedCommand = new RelayCommand(SizeChanged);
            Visual3DChilds = new ObservableCollection<Viewport2DVisual3D>();
            ViewPort3DAndViewModels = new List<ViewPort3DAndViewModel>();
        }
        public ICommand SizeChangedCommand { get; set; }

        public void SizeChanged(object parameters)
        {

        }

        #region Regular
        public ICommand ViewLoaded { get; set; }
        public void ViewIsInitializedCommand(object parameters)
        {
        }

        public ICommand MouseDown { get; set; }
        public void MouseDownCommand(object parameters)
        {
            Point point = (Point)parameters;
            if(MouseDownEvent != null)
            {
                MouseDownEvent(this, new MouseActionArgs() { Position = point });
            }
        }

        /// <summary>
        /// Returns true when a fullscreen control was active and has been handed back, and false
        /// when Framework was already null.
        /// </summary>
        public bool ExitFullScreen()
        {
            if(Framework != null)
            {
                DispatcherService.Invoke(() =>
                {
                    var shrinkedFramework = Framework;
                    // Framework is cleared before SetContent re-parents the control, since a WPF
                    // element can be the content of only one parent at a time. The saved width and
                    // height are then restored, and every panel's IsClicked and IsFullscreen are
                    // reset.
                    Framework = null;

                    if(shrinkedFramework != null)
                    {
                        shrinkedFramework.Width = _selectedWidth;
                        shrinkedFramework.Height = _selectedHeight;
                        _currentChildControl.Width = _selectedWidth;
                        _currentChildControl.Height = _selectedHeight;
                        _currentChildControl.SetContent(shrinkedFramework);
                        FrontViewEnabled = false;
                        foreach (var item in ViewPort3DAndViewModels)
                        {
                            var childControlVM = item.ChildControlVM;
                            childControlVM.IsClicked = false;
                            childControlVM.ContentViewModel.IsFullscreen = false;
                        }
                    }

                });

                // Raised after the dispatcher call returns, outside the UI-thread block.
                if (SetFullScreenEvent != null)
                {
                    SetFullScreenEvent(this, false);
                }
                return true;
            }
            return false;
        }

        internal void Dispose()
        {
            ExitFullScreen();
        }

        public ICommand MouseDoubleClickCommand { get; set; }
        public void MouseDoubleClick(object parameters)
        {
            try
            {
                DispatcherService.Invoke(() =>
                {
                    // This return leaves only the lambda, so a fullscreen video display stays
                    // fullscreen, yet MouseDoubleClickEvent below still fires.
                    if (Framework is MainView.Controls.VideoDisplay.VideoDisplayView)
                    {
                        //Do not allow VideoDisplay Fullscreen on Double-Tap
                        return;
                    }

                    var wasFullscreen = ExitFullScreen();
                    if (!wasFullscreen)
                    {
                        // When nothing was fullscreen, the first panel marked clicked whose
                        // content is an ImageDisplayView is enlarged; other content types never go
                        // fullscreen this way.
                        foreach (var item in ViewPort3DAndViewModels)
                        {
                            var childControlVM = item.ChildControlVM;
                            if (childControlVM.IsClicked && (item.Viewport2Dv3D.Visual as ChildControlView).ContentUserCtrl.Content is ImageDisplayView)
                            {
                                SetFullScreen(item);
                                return;
                            }
                        }
                    }
                });
                MouseDoubleClickEvent?.Invoke(this, new MouseActionArgs());
            }
            catch (Exception ex)
            {
                Logging.Log(ex);
            }
        }


        public void SetFullScreen(ViewPort3DAndViewModel display)
        {
            DispatcherService.Invoke(() =>
            {
                var childControlVM = display.ChildControlVM;
                childControlVM.IsClicked = false;
                childControlVM.ContentViewModel.IsFullscreen = true;
                _currentChildControl = display.Viewport2Dv3D.Visual as ChildControlView;
                UserControl framework = _currentChildControl.ContentUserCtrl.Content as UserControl;
                // Detaches the content from the child first so it can be shown elsewhere. Its
                // fixed size is saved before being set to NaN, which WPF treats as Auto, so it
                // stretches to fill the fullscreen host.
                _currentChildControl.SetContent(null);
                _selectedWidth = framework.Width;
                _selectedHeight = framework.Height;

                Framework = framework;
                if (Framework != null)
                {
                    Framework.Height = double.NaN;
                    Framework.Width = double.NaN;

                    FrontViewEnabled = true;
                }
            });
            if (SetFullScreenEvent != null)
            {
                SetFullScreenEvent(this, true);
            }
        }

        public ICommand MouseMove { get; set; }
        public void MouseMoveCommand(object parameters)
        {
            Point point = (Point)parameters;
            if (MouseMoveEvent != null)
            {
                MouseMoveEvent(this, new MouseActionArgs() { Position = point });
            }
        }
        #endregion

        #region Gerneral
        public void Add3DChildControl(Viewport2DVisual3D viewport2DVisual3D, TranslateTransform3D transform3D = null)
        {

            // The visual must be a ChildControlView whose DataContext is a ChildControlViewModel.
            // When no transform is given, the panel starts at (-10, -10, -2).
            var childControlVM = ((viewport2DVisual3D).Visual as ChildControlView).DataContext as ChildControlViewModel;
            if (transform3D == null)
            {
                childControlVM.Transformation3D = new TranslateTransform3D(-10, -10, -2);
            }
            else
            {
                childControlVM.Transformation3D = transform3D;
            }


            ViewPort3DAndViewModels.Add(new ViewPort3DAndViewModel(childControlVM, viewport2DVisual3D));
            Visual3DChilds.Add(viewport2DVisual3D);

        }

        public void Remove3DChildControl(Identifier3DControl identifier)
        {
            // Matches on Identifier.Id and removes only the first panel with that Id from both
            // collections, then forces a full garbage collection.
            ViewPort3DAndViewModel toRemove = ViewPort3DAndViewModels.FirstOrDefault(n => n.ChildControlVM.Identifier.Id == identifier.Id);
            ViewPort3DAndViewModels.Remove(toRemove);
            Visual3DChilds.Remove(toRemove.Viewport2Dv3D);

            GC.Collect();
        }

        /// <summary>
        /// Works in two passes because removing from ViewPort3DAndViewModels while enumerating it
        /// would throw. Matching panels have their content view model disposed on the dispatcher
        /// first, and are then removed one by one.
        /// </summary>
        public void RemoveAll(eDisplayTypes type)
        {
            var toRemove = new List<ViewPort3DAndViewModel>();
            foreach(var model in ViewPort3DAndViewModels)
            {
                var rem = model != null && model.ChildControlVM.Identifier.Type == type;

                if (rem)
                {
                    toRemove.Add(model);
                    if (model.ChildControlVM.ContentViewModel != null)
                    {
                        DispatcherService.Invoke(() =>
                        {
                            model.ChildControlVM.ContentViewModel.Dispose();
                        });
                    }
                }
            }

            foreach(var model in toRemove)
            {
                DispatcherService.Invoke(() =>
                {
                    Remove3DChildControl(model.ChildControlVM.Identifier);
                });
            }

        }

        public Identifier3DControl GetChildIdentifier(string ContentId)
        {
            var model = ViewPort3DAndViewModels.FirstOrDefault(n => n.ChildControlVM.ContentViewModel?.ContentId == ContentId);
            if (model == null) { return null; }
            return model.ChildControlVM.Identifier;
        }

        #endregion

        /// <summary>
        /// Only offset.Y is used. It shifts every panel of the given type vertically and wraps the
        /// result once into roughly -10 to 10, so Y 8 plus 5 gives 13, which becomes -7. The new
        /// plain translation replaces any rotation group.
        /// </summary>
        public void TransformAll(Point3D offset, eDisplayTypes type)
        {

            foreach (var item in ViewPort3DAndViewModels)
            {
                if (item is null) { continue; }
                if (item.ChildControlVM.Identifier.Type != type) { continue; }
                var item3DMatrix = item.ChildControlVM.Transformation3D.Value;

                double targetY = item3DMatrix.OffsetY + offset.Y;

                if(targetY > 10)
                {
                    targetY -= 20;
                }
                if (targetY < -10)
                {
                    targetY += 20;
                }

                item.ChildControlVM.Transformation3D = new TranslateTransform3D(item3DMatrix.OffsetX, targetY, item3DMatrix.OffsetZ);
            }
        }

        public List<ViewPort3DAndViewModel> GetViewPortAndVM(eDisplayTypes type)
        {
            // Panels of the type, highest Y offset first.
            return ViewPort3DAndViewModels.Where(n => n.ChildControlVM.Identifier.Type == type).OrderByDescending(o => o.ChildControlVM.Transformation3D.Value.OffsetY).ToList();
        }

        /// <summary>
        /// The type is matched by the enum's name, for example "Display". Each panel's position is
        /// rotated about (0, 0, -6) by grade through Transformations.RotatePoint3D and stored as a
        /// plain translation.
        /// </summary>
        public void TranslateAll(double grade, string type)
        {

            foreach (var item in ViewPort3DAndViewModels)
            {
                if (item is null) { continue; }
                if (item.ChildControlVM.Identifier.Type.ToString() != type) { continue; }
                Transform3DGroup group3D = new Transform3DGroup();
                var item3DMatrix = item.ChildControlVM.Transformation3D.Value;
                Point3D newPos = Transformations.RotatePoint3D(new Point3D(item3DMatrix.OffsetX, item3DMatrix.OffsetY, item3DMatrix.OffsetZ), new Point3D(0, 0, -6), grade);
                item.ChildControlVM.Transformation3D = new TranslateTransform3D(newPos.X, newPos.Y, newPos.Z);

            }

        }


        /// <summary>
        /// Applies to every panel regardless of type. The rotation is placed before the existing
        /// transform in the group, so each panel spins about its own origin and then is moved to
        /// its place. The animation turns 180 degrees every 2 seconds forever, and IsCumulative
        /// continues from the last angle instead of jumping back. Any later move that replaces
        /// Transformation3D with a plain translation ends the spin, and calling this again nests
        /// the groups.
        /// </summary>
        public void RotateTAll()
        {
            foreach (var item in ViewPort3DAndViewModels)
            {

                Transform3DGroup group3D = new Transform3DGroup();
                RotateTransform3D rotation = new RotateTransform3D
                {
                    Rotation = Rotation3D.Identity,
                    CenterX = 0,
                    CenterY = 0,
                    CenterZ = 0
                };
                var aAnimation = new Rotation3DAnimation(new AxisAngleRotation3D(new Vector3D(0, -1, 0), -180), TimeSpan.FromSeconds(2))
                {
                    DecelerationRatio = 0.1,
                    RepeatBehavior = RepeatBehavior.Forever,
                    IsCumulative = true
                };

                group3D.Children.Add(rotation);
                group3D.Children.Add(item.ChildControlVM.Transformation3D);
                item.ChildControlVM.Transformation3D = group3D;
                rotation.BeginAnimation(RotateTransform3D.RotationProperty, aAnimation);
            }

        }
    }
}
