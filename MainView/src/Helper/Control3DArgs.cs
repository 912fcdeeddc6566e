/*
 * Wraps one Viewport2DVisual3D reference so it can be passed around.
 */
using System.Windows.Media.Media3D;

namespace MainView.Helper
{
    public class Control3DArgs
    {
        public Viewport2DVisual3D ViewPort3DChild { get; set; }
    }
}
