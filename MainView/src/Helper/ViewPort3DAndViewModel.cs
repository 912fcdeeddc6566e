/*
 * Pairs a child control view model with a Viewport2DVisual3D so both travel as one object; the
 * constructor fills both and either can be replaced later.
 */
using MainView.Control3D.Childs;
using System.Windows.Media.Media3D;

namespace MainView.Helper
{
    public class ViewPort3DAndViewModel
    {
        #region Public Properties
        public ChildControlViewModel ChildControlVM { get; set; }

        public Viewport2DVisual3D Viewport2Dv3D { get; set; }
        #endregion

        #region CTOR
        public ViewPort3DAndViewModel(ChildControlViewModel childControlViewModel, Viewport2DVisual3D viewport2DVisual3D)
        {
            ChildControlVM = childControlViewModel;
            Viewport2Dv3D = viewport2DVisual3D;
        }
        #endregion
    }
}
