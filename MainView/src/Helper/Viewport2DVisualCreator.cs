/*
 * Wraps a 2D control and its view model into a Viewport2DVisual3D for the 3D scene. The control
 * becomes the content of a ChildControlView and is drawn on a rectangular mesh. The visual's
 * transform follows the child view model's Transformation3D through a binding. Line displays get a
 * tall 2 × 200 quad and other types a 2 × 2 square, and callers move a display by replacing
 * Transformation3D, as DisplayManager does.
 */
using Lib.SystemComponentModel;
using MainView.Control3D;
using MainView.Control3D.Childs;
using MainView.Control3D.Structures;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace MainView.Helper
{
    public static class Viewport2DVisualCreator
    {
        /// <summary>
        /// The child view's DataContext has to be a ChildControlViewModel; both builders cast to it
        /// and tag it with an identifier built from the display type.
        /// </summary>
        public static Viewport2DVisual3D Create(UserControl userControl, InotifyBase viewModel, eDisplayTypes type)
        {
            userControl.DataContext = viewModel;

            var childControl = new ChildControlView();
            childControl.SetContent(userControl);           

            if(type == eDisplayTypes.Line)
            {
                return ChildControlToViewport2DLine(childControl, new Identifier3DControl(type));
            }           
            return ChildControlToViewport2D(childControl, new Identifier3DControl(type));
        }

        /// <summary>
        /// Same steps as ChildControlToViewport2D, but with the tall line mesh.
        /// </summary>
        private static Viewport2DVisual3D ChildControlToViewport2DLine(ChildControlView childControl, Identifier3DControl identifier)
        {
            var vm = childControl.DataContext as ChildControlViewModel;
            vm.Identifier = identifier;

            var vpItem = CreateLineFromFramework(childControl);

            // Replacing Transformation3D on the view model moves the quad in the scene.
            var transformation = new Binding("Transformation3D") { Source = vm };

            BindingOperations.SetBinding(vpItem, Viewport2DVisual3D.TransformProperty, transformation);
            return vpItem;
        }



        private static Viewport2DVisual3D ChildControlToViewport2D(ChildControlView childControl, Identifier3DControl identifier)
        {
            var vm = childControl.DataContext as ChildControlViewModel;
            vm.Identifier = identifier;

            var vpItem = CreateFromFramework(childControl);

            var transformation = new Binding("Transformation3D") { Source = vm };

            BindingOperations.SetBinding(vpItem, Viewport2DVisual3D.TransformProperty, transformation);
            return vpItem;
        }

        private static Viewport2DVisual3D CreateFromFramework(FrameworkElement framework)
        {
            Viewport2DVisual3D visual = new Viewport2DVisual3D
            {
                Visual = framework
            };

            // Square from (-1,-1) to (1,1) in the z = 0 plane. The texture coordinates map its
            // corner (-1,1) to the control's (0,0), so the control appears upright across the
            // whole face.
            MeshGeometry3D mesh = new MeshGeometry3D();
            Point3DCollection p3dseq = new Point3DCollection();
            p3dseq.Add(new Point3D(-1, 1, 0));
            p3dseq.Add(new Point3D(-1, -1, 0));
            p3dseq.Add(new Point3D(1, -1, 0));
            p3dseq.Add(new Point3D(1, 1, 0));
            mesh.Positions = p3dseq;
            PointCollection p2dseq = new PointCollection();
            p2dseq.Add(new Point(0, 0));
            p2dseq.Add(new Point(0, 1));
            p2dseq.Add(new Point(1, 1));
            p2dseq.Add(new Point(1, 0));
            mesh.TextureCoordinates = p2dseq;
            // Triangles 0-1-2 and 2-3-0 cover the quad; their counter-clockwise order, seen from
            // +Z, makes that side the front face.
            Int32Collection tc = new Int32Collection();
            tc.Add(0);
            tc.Add(1);
            tc.Add(2);
            tc.Add(2);
            tc.Add(3);
            tc.Add(0);
            mesh.TriangleIndices = tc;

            // This material is marked as the visual host, so the hosted control is drawn in place
            // of the black brush and stays interactive.
            var dMaterial = new DiffuseMaterial(Brushes.Black);
            Viewport2DVisual3D.SetIsVisualHostMaterial(dMaterial, true);

            visual.Material = dMaterial;
            visual.Geometry = mesh;

            return visual;
        }

        private static Viewport2DVisual3D CreateLineFromFramework(FrameworkElement framework)
        {
            Viewport2DVisual3D visual = new Viewport2DVisual3D
            {
                Visual = framework
            };

            MeshGeometry3D mesh = new MeshGeometry3D();
            Point3DCollection p3dseq = new Point3DCollection();
            // Same layout as the square but 200 units tall, so the control's texture is stretched
            // 100 times more vertically than horizontally.
            p3dseq.Add(new Point3D(-1, 100, 0));
            p3dseq.Add(new Point3D(-1, -100, 0));
            p3dseq.Add(new Point3D(1, -100, 0));
            p3dseq.Add(new Point3D(1, 100, 0));
            mesh.Positions = p3dseq;
            PointCollection p2dseq = new PointCollection();
            p2dseq.Add(new Point(0, 0));
            p2dseq.Add(new Point(0, 1));
            p2dseq.Add(new Point(1, 1));
            p2dseq.Add(new Point(1, 0));
            mesh.TextureCoordinates = p2dseq;
            Int32Collection tc = new Int32Collection();
            tc.Add(0);
            tc.Add(1);
            tc.Add(2);
            tc.Add(2);
            tc.Add(3);
            tc.Add(0);
            mesh.TriangleIndices = tc;

            var dMaterial = new DiffuseMaterial(Brushes.Black);
            Viewport2DVisual3D.SetIsVisualHostMaterial(dMaterial, true);

            visual.Material = dMaterial;
            visual.Geometry = mesh;

            return visual;
        }
    }
}
