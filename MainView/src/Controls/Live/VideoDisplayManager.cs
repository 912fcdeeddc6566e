/*
 * Builds the pool of 3D video displays used in automatic mode and binds engines to them. The
 * constructor creates three layers of empty displays and hides them. AddDisplays binds every
 * engine to a display, taking the highest Z offsets first, and starts the InteractiveOrganizer.
 * RemoveDisplays unbinds them and stops it. While active, core selection changes are passed to the
 * organizer's ToFront.
 */
using MainView.Controls.Live.AutoMode;
using MainView.Controls.ReportControl;
using MainView.Controls.ReportControl.Structures;
using MainView.Controls.VideoDisplay;
using MainView.Control3D;
using MainView.Control3D.Structures;
using MainView.Helper;
using MainView.Positioning;
using Core.CoreInterface;
using Core.Processes;
using Core.Recording;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media.Media3D;

namespace MainView.Controls.Live
{
    class VideoDisplayManager
    {
        private Control3DViewModel _ctrl3DViewModel;
        private InteractiveOrganizer _organizer;
        private Point3D _center;
        bool _active = false;

        public VideoDisplayManager(Control3DViewModel ctrl3DViewModel)
        {
            _organizer = new InteractiveOrganizer(ctrl3DViewModel);
            _center = new Point3D(0, 0, -6);
            _ctrl3DViewModel = ctrl3DViewModel;
            CoreStatic.SelectedEngineChangedEvent += OnDeviceSelected;
            // The three layers sit at Z -35, -15 and -3, each with its own distance argument for
            // PositionCalculator.Generate.
            AddLayerDisplays(-35, 17);
            AddLayerDisplays(-15, 12);
            AddLayerDisplays(-3, 7);
            _organizer.HideAll();
        }

        private void OnDeviceSelected(object sender, SelectedProcessingEngEventArgs e)
        {
            // Ignored while inactive and when the selection is cleared to null.
            if(_active && e.SelectedProcessingEngine != null) _organizer.ToFront(e.SelectedProcessingEngine.DeviceId);
        }

        public void AddDisplays()
        {
            _active = true;
            RegisterViews();
            // The selected id can be null, in which case SelectedToFront falls back to the engine
            // with the largest difference.
            _organizer.Start(CoreStatic.GetSelectedId());
        }

        public void RemoveDisplays()
        {
            UnregisterViews();
            _organizer.Stop();
            _active = false;
        }

        private void AddLayerDisplays(double zLayer, double distance)
        {
            var depth = 4;
            foreach (var pos in PositionCalculator.Generate(8, distance, depth, zLayer))
            {
                 AddDummy(pos);
            }
            
        }
      
        /// <summary>
        /// Creates a display with no engine bound to it; RegisterViews binds one later. Building
        /// the visual and adding it to the scene runs on the dispatcher.
        /// </summary>
        private void AddDummy(Point3D position)
        {
            UserControl display = new VideoDisplayView(500, 350);
            VideoDisplayViewModel vm = new VideoDisplayViewModel();
            DispatcherService.Invoke(() =>
            {
                Viewport2DVisual3D displayControl = Viewport2DVisualCreator.Create(display, vm, eDisplayTypes.Video);
                _ctrl3DViewModel.Add3DChildControl(displayControl, new System.Windows.Media.Media3D.TranslateTransform3D(position.X, position.Y, position.Z));
            });
        }

        private void UnregisterViews()
        {
            List<ViewPort3DAndViewModel> displaysAll = null;
            DispatcherService.Invoke(() =>
            {
                displaysAll = _ctrl3DViewModel.GetViewPortAndVM(eDisplayTypes.Video);
                foreach (var vpAndVM in displaysAll)
                {
                    ((vpAndVM.ChildControlVM.ContentViewModel) as VideoDisplayViewModel).UnRegisterEngine();
                }
            });
        }

        private void RegisterViews()
        {
            List<ProcessingEngine> engines = CoreStatic.GetAllEngines();

            List<ViewPort3DAndViewModel> displaysAll = null;
            DispatcherService.Invoke(() =>
            {
                displaysAll = _ctrl3DViewModel.GetViewPortAndVM(eDisplayTypes.Video);
                // When there are more engines than displays, more layers are added and the list is
                // read again so that it includes them.
                if (engines.Count > displaysAll.Count)
                {
                    AddMoreIfNeed(engines.Count - displaysAll.Count);
                    displaysAll = _ctrl3DViewModel.GetViewPortAndVM(eDisplayTypes.Video);
                }
                // Sorted by Z offset, highest first, so the first engines go to the layer at -3,
                // which is the highest Z.
                List<ViewPort3DAndViewModel> orderedByLayer = displaysAll.OrderByDescending(n => n.ChildControlVM.Transformation3D.Value.OffsetZ).ToList();
                // Displays beyond engines.Count stay unbound, and the loop needs at least
                // engines.Count displays after AddMoreIfNeed.
                for (int i = 0; i < engines.Count; i++)
                {
                    ((orderedByLayer[i].ChildControlVM.ContentViewModel) as VideoDisplayViewModel).RegisterEngine(engines[i], true);
                }
            });
        }

        /// <summary>
        /// Adds one layer for each started block of 8 missing displays, each at a lower Z. For
        /// example, count 10 adds layers at Z -30 and -38 with distance 10, then stops at added =
        /// 16.
        /// </summary>
        private void AddMoreIfNeed(int count)
        {
            for (int added = 0; added < count; added += 8)
            {
                AddLayerDisplays(-30 - added, 10);
            }
        }
    }
}
