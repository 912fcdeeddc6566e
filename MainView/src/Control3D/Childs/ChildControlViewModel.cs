/*
 * Holds the state behind one 3D child panel: its 3D transform, its hosted content's view model,
 * its identifier, and selection and hover flags. Properties bound for display raise change
 * notification through InotifyBase. The mouse commands only flip flags; Control3DViewModel reads
 * IsClicked to decide which panel goes fullscreen. Position changes replace Transformation3D with
 * a new TranslateTransform3D rather than mutating the current one.
 */
using Lib.Command;
using Lib.SystemComponentModel;
using Lib.ViewModel.Interfaces;
using MainView.Helper;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Media3D;

namespace MainView.Control3D.Childs
{
    public class ChildControlViewModel : InotifyBase
    {
        public Transform3D OriginalPosition { get; set; }
        /// <summary>
        /// Writing this public field directly skips the change notification that the
        /// Transformation3D setter raises.
        /// </summary>
        public Transform3D _Transformation3D;
        public bool IsTransforming { get; set; }
        public bool IsClicked { get; set; }

        public IDisplayViewModel ContentViewModel { get; set; }

        public ChildControlViewModel()
        {
            MouseDown = new RelayCommand(MouseDownCommand);
            MouseUp = new RelayCommand(MouseUpCommand);
            MouseDoubleClick = new RelayCommand(MouseDoubleClickCommand);
            MouseEnter = new RelayCommand(MouseEnterCommand);
            MouseLeave = new RelayCommand(MouseLeaveCommand);
        }



        /// <summary>
        /// Reads the translation part of the transform's combined matrix. For a Transform3DGroup
        /// this is the offset of all children together.
        /// </summary>
        public Point3D GetPos() 
        {
            double x = Transformation3D.Value.OffsetX;
            double y = Transformation3D.Value.OffsetY;
            double z = Transformation3D.Value.OffsetZ;


            return new Point3D(x,y,z);
        }

        bool _isSelected = false;
        public Transform3D Transformation3D
        {
            get { return _Transformation3D; }
            set
            {
                _Transformation3D = value;
                NotifyPropertyChanged(nameof(Transformation3D));
            }
        }

        public ICommand MouseEnter { get; set; }
        public void MouseEnterCommand(object parameters)
        {
            IsMouseOver = true;
        }

        public ICommand MouseLeave { get; set; }
        public void MouseLeaveCommand(object parameters)
        {
            IsMouseOver = false;
        }

        public ICommand MouseDoubleClick { get; set; }
        /// <summary>
        /// Besides toggling selection, it marks the panel as clicked.
        /// Control3DViewModel.MouseDoubleClick looks for a clicked panel and clears the flag again.
        /// </summary>
        public void MouseDoubleClickCommand(object parameters)
        {
            IsSelected = !IsSelected;
            IsClicked = true;
        }



        public ICommand MouseUp { get; set; }
        public void MouseUpCommand(object parameters)
        {

        }

        public ICommand MouseDown { get; set; }
        public void MouseDownCommand(object parameters)
        {

        }

        /// <summary>
        /// The move is applied only when the new Z stays below zero; otherwise the whole move is
        /// dropped, X and Y included. For example, Z -0.5 with zOffset 1 gives 0.5, so nothing
        /// changes. Any group transform is replaced by a plain translation.
        /// </summary>
        public void MoveControlXY(double xOffset, double yOffset, double zOffset)
        {
            var mat = Transformation3D.Value;
            var z = mat.OffsetZ + zOffset;           
          
            if(z<0)
            Transformation3D = new TranslateTransform3D(mat.OffsetX + xOffset, mat.OffsetY + yOffset, z);
        }

        public Identifier3DControl Identifier { get; set; }

        #region Framework
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                NotifyPropertyChanged("IsSelected");
            }
        }

        bool _isMouseOver = false;
        public bool IsMouseOver
        {
            get { return _isMouseOver; }
            set
            {
                _isMouseOver = value;
                NotifyPropertyChanged("IsMouseOver");
            }
        }

        FrameworkElement _contentFrameWork;

        public FrameworkElement ContentFramework
        {
            get { return _contentFrameWork; }
            set
            {
                _contentFrameWork = value;
                NotifyPropertyChanged(nameof(ContentFramework));
            }
        }

        /// <summary>
        /// A plain auto-property with no change notification, so bindings do not see updates
        /// written by ChildControlView.
        /// </summary>
        public bool IsControlVisible { get; set; }

        #endregion
    }
}
