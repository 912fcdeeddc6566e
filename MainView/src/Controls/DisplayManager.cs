/*
 * Lays out a rows-by-cols grid of image displays in the shared 3D control and scrolls it across
 * dataCount items by moving displays in Y, wrapping any that leave the band to its other end.
 * CreateDisplays builds and parks the displays, ShowDisplays places them and enables scrolling,
 * and Init binds a device and an item count. Each scroll step queues a snapshot of wrapped and
 * unchanged displays on a DisplayProcessor, which assigns item positions and requests data for
 * reset displays through RequestDisplayDataEvent. Its ScrollResultEvent reports whether slots run
 * past the last item, which drives the memory buffer setting and autoscroll.
 */
using Core.Processes;
using Lib.Buffers;
using Lib.Processes;
using Lib.ViewModel.Interfaces;
using MainView.Control3D;
using MainView.Control3D.Structures;
using MainView.Controls.Display;
using MainView.Controls.Structures;
using MainView.Helper;
using MainView.Positioning;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Media.Media3D;

namespace MainView.Controls
{
    /// <summary>
    /// Describes one display that needs new content: the item position it now stands for, plus the
    /// display and its view model, so a handler can load that item into it.
    /// </summary>
    public class DisplayScrolledArgs : EventArgs
    {
        public string DisplayId { get; set; }
        public long SourcePosition { get; set; }
        public IDisplayViewModel DisplayVM { get; set; }
        public ViewPort3DAndViewModel Display { get; set; }
    }

    public class DisplayManager
    {
        /// <summary>
        /// Displays that crossed a limit in the last scroll step and were wrapped and reset.
        /// SortDisplays rebuilds this list on each call, and its count is how far DisplayTop moves.
        /// </summary>
        private List<ViewPort3DAndViewModel> _resetedDisplays;
        /// <summary>
        /// Displays that stayed inside the limits in the last step and keep their content.
        /// </summary>
        private List<ViewPort3DAndViewModel> _unchangedDisplays;

        public event EventHandler<EventArgs> DisplayPosChangedEvent;
        public event EventHandler<DisplayScrolledArgs> RequestDisplayDataEvent;

        /// <summary>
        /// Item position shown by the first display in descending-Y order. It may go negative or
        /// past the item count, because ReNumber skips positions outside the data.
        /// </summary>
        public int DisplayTop { get; set; }
        public int DisplayBottom { get; set; }
        public int DisplayCount { get; set; }

        /// <summary>
        /// When set, each scroll result that does not report the end as centered triggers another
        /// Scroll(-50).
        /// </summary>
        public bool Autoscroll { get; set; }

        private ProcessingEngine _selectedDevice;

        private DisplayProcessor _displaylProcessor;
        private Control3DViewModel _ctrl3DViewModel;

        private DisplayPositions _displayPos;
        /// <summary>
        /// Scene units moved per unit of scroll delta; a delta of 120 moves every display by 0.48.
        /// </summary>
        private double _scrollFactor = 0.004;

        private int _dataCount;
        private int _rows;
        private int _cols;
        /// <summary>
        /// Stays false until ShowDisplays has placed the grid and set the wrap limits, and is
        /// cleared again while ShowDisplays repositions.
        /// </summary>
        private bool _isEnableScroll;

        private eDisplayTypes _displayType;

        public DisplayManager(Control3DViewModel ctrl3DViewModel, eDisplayTypes displayType)
        {
            Autoscroll = false;
            _displayType = displayType;

            // Scroll and click items are queued on this processor and handled in its ProcessItem;
            // 1 is passed as its buffer size.
            _displaylProcessor = new DisplayProcessor(1);

            _displaylProcessor.DisplayScrolledEvent += OnDisplayScrolled;
            _displaylProcessor.ScrollResultEvent += OnScrollResult;

            _ctrl3DViewModel = ctrl3DViewModel;

            _ctrl3DViewModel.MouseWheelEvent += OnMouseWheel;
            _ctrl3DViewModel.MouseDoubleClickEvent += OnMouseDoubleClickEvent;

            _displayPos = new DisplayPositions();
        }

        private void OnMouseDoubleClickEvent(object sender, MouseActionArgs e)
        {
            try
            {
                // Double-clicks are ignored until Init has bound a device.
                if (_selectedDevice != null)
                {
                    var itemList = _ctrl3DViewModel.GetViewPortAndVM(_displayType);
                    // The processor records the first display now in fullscreen; while one is
                    // recorded, IsScrollEnabled is false and wheel scrolling stops.
                    _displaylProcessor.AddItem(new ClickItem { Displays = itemList }, false);
                }
            }
            catch (Exception ex)
            {
                Console.Write(ex.Message);
            }
        }

        private void OnMouseWheel(object sender, MouseActionArgs e)
        {
            try
            {
                // Wheel scrolling needs a bound device and no fullscreen display; the sign of the
                // delta sets the direction inside Scroll.
                if (_displaylProcessor.IsScrollEnabled && _selectedDevice != null)
                {
                    Scroll(e.ScrollDelta);
                }
            }
            catch (Exception ex)
            {
                Console.Write(ex.Message);
            }
        }

        private void OnScrollResult(object sender, ScrollResultArgs e)
        {
            if(_selectedDevice != null)
            {
                // The memory buffer stays enabled only while the last scroll step left display
                // slots beyond the final item.
                _selectedDevice.Settings.IsMemoryBufferEnabled.Value = e.IsEndNotFilled;
            }
            // Autoscroll keeps stepping by -50, which is 0.2 units toward higher Y, until a result
            // reports the end as centered. Scroll is marshalled to the dispatcher because it
            // rewrites display transforms.
            if(Autoscroll & !e.IsEndCentered)
            {
                DispatcherService.Invoke(() => Scroll(-50));
            }
        }

        private void OnDisplayScrolled(object sender, DisplayScrolledArgs e)
        {
            RequestDisplayDataEvent.Invoke(this, e);
        }

        /// <summary>
        /// Stores the item count and device, then on the dispatcher optionally re-centres the grid
        /// and runs Scroll(0). That call requests data for every in-range display left in the reset
        /// state.
        /// </summary>
        internal void Init(int dataCount, ProcessingEngine selectedDevice, int? closestIndex, bool initDisplays = true)
        {
            _displaylProcessor.Reset();

            _dataCount = dataCount;
            _selectedDevice = selectedDevice;

            DispatcherService.Invoke(() =>
            {
                if (initDisplays)
                    InitDisplays(closestIndex);

                Scroll(0);
            });
        }

        private void InitDisplays(int? closestIndex)
        {
            var displays = _ctrl3DViewModel.GetViewPortAndVM(_displayType).ToList();

            // Centres on closestIndex when one is given, otherwise on the middle item.
            var centerIndex = closestIndex.HasValue ? closestIndex.Value : _dataCount / 2;
            // Moves the centre row up by half the grid's rows and converts back to the item index
            // at a row start. Example: rows 3, cols 4, centre 10 gives Math.Round(-1.5) = -2
            // (rounding to even) plus Ceiling(2.5) = 3, so DisplayTop = 4. Centre 0 gives -8,
            // which leaves the first two rows without items.
            DisplayTop = ((int)Math.Round(-_rows / 2d) + (int)Math.Ceiling((double)centerIndex / _cols)) * _cols;
            // A top beyond the item count would show nothing, so it falls back to the first item.
            if(_dataCount < DisplayTop)
            {
                DisplayTop = 0;
            }

            foreach (var displayItem in displays)
            {
                // Resetting every display makes the following Scroll(0) request fresh data for all
                // of them.
                if (displayItem.ChildControlVM.ContentViewModel is ImageDisplayViewModel vm)
                {
                    vm.Reset();
                }
            }
        }

        private void Scroll(double delta)
        {
            // A zero or negative delta counts as page up: displays move toward higher Y and
            // DisplayTop increases.
            var isPageUp = (delta <= 0);
            if (_isEnableScroll && IsCanScroll(isPageUp, delta))
            {
                SortDisplays(delta);
                // DisplayTop moves by the number of wrapped displays. This is normally whole rows,
                // since displays in a row share one Y; with cols 4 and one wrapped row, page up
                // adds 4.
                DisplayTop = DisplayTop + (_resetedDisplays.Count * (isPageUp == true ? 1 : -1));
                DisplayBottom = DisplayTop + DisplayCount;

                // The processor gets these lists as they are now; the next SortDisplays call
                // creates new lists rather than changing these.
                var item = new DisplayScrollItem
                {
                    IsPageUp = isPageUp,
                    UnchangedDisplays = _unchangedDisplays,
                    ResetedDisplays = _resetedDisplays,
                    DisplayTop = DisplayTop,
                    SelectedDevice = _selectedDevice,
                    DataCount = _dataCount
                };

                _displaylProcessor.AddItem(item, false);

                DisplayPosChangedEvent?.Invoke(this, new EventArgs());
            }
        }

        /// <summary>
        /// Refuses to run past the data. Page up stops once DisplayTop exceeds dataCount minus half
        /// the grid, and page down once DisplayTop reaches minus half the grid. Example: 12
        /// displays and 100 items stop page up from DisplayTop 95 and page down from -6.
        /// </summary>
        private bool IsCanScroll(bool? isPageUp, double delta)
        {
            if (_selectedDevice == null || DisplayCount <= 0)
                return false;

            // A zero delta always passes, so Scroll(0) only renumbers and refreshes without moving
            // anything.
            if (delta != 0)
            {
                if ((bool)isPageUp && _dataCount < DisplayTop + DisplayCount * 0.5)
                    return false;
                else if (!(bool)isPageUp && 0 >= DisplayTop + DisplayCount * 0.5)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Pushes a processing state to each display whose view model reports the given scene
        /// number; displays that report no scene are skipped.
        /// </summary>
        public void UpdateDisplay(long sceneNr, bool isProcessing)
        {
            var viewports = _ctrl3DViewModel.GetViewPortAndVM(_displayType).ToList();
            foreach (var viewport in viewports)
            {
                var displayVM = (viewport.ChildControlVM.ContentViewModel as ImageDisplayViewModel);
                var displaySceneNr = displayVM.GetSceneNr();

                if (displaySceneNr.HasValue && displaySceneNr.Value == sceneNr)
                    displayVM.UpdateState(isProcessing);
            }
        }


        private void SortDisplays(double delta)
        {
            // Sorted highest OffsetY first; CreateNewOrder relies on this order when it numbers
            // the displays.
            var orderedDisplays = _ctrl3DViewModel.GetViewPortAndVM(_displayType).OrderByDescending(n => n.ChildControlVM.Transformation3D.Value.OffsetY).ToList();
            _resetedDisplays = new List<ViewPort3DAndViewModel>();
            _unchangedDisplays = new List<ViewPort3DAndViewModel>();

            foreach (var display in orderedDisplays)
            {
                var displayVM = (display.ChildControlVM.ContentViewModel as ImageDisplayViewModel);
                var trans3D = display.ChildControlVM.Transformation3D.Value;

                // A positive delta lowers Y and a negative one raises it.
                var newY = trans3D.OffsetY - (delta * _scrollFactor);
                // A display that leaves the band moves by the full band height (rows × 2.05) to
                // the other end, which keeps the grid spacing. It is also reset so it waits for
                // new data. Example: with 3 rows the band runs from -5 to 1.15, so a display moved
                // to 1.3 wraps to -4.85.
                if (newY < _displayPos.UpperLimit)
                {
                    newY += _displayPos.MinMaxDistance;
                    displayVM.Reset();
                    _resetedDisplays.Add(display);
                }
                else if (newY > _displayPos.BottomLimit)
                {
                    newY -= _displayPos.MinMaxDistance;
                    displayVM.Reset();
                    _resetedDisplays.Add(display);
                }
                else
                {
                    _unchangedDisplays.Add(display);
                }

                // Every display gets a new transform; the binding set up in
                // Viewport2DVisualCreator applies it to the display's 3D quad.
                display.ChildControlVM.Transformation3D = new TranslateTransform3D(trans3D.OffsetX, newY, trans3D.OffsetZ);
            }
        }

        public void CreateDisplaysAsync(int rows, int cols)
        {
            // Size carries cols as Width and rows as Height, and CreateDisplays reads them back
            // the same way.
            UIStatic.Processor.AddJob(new Lib.Processors.JobItem<Size>(CreateDisplays, new Size(cols, rows)));
        }

        /// <summary>
        /// Builds rows × cols displays on the dispatcher, adds them to the 3D control and parks
        /// them away from the grid. ShowDisplays has to run afterwards to place them.
        /// </summary>
        public bool CreateDisplays(Size size)
        {
            _rows = size.Height;
            _cols = size.Width;
            var totalDisplay = _rows * _cols;

            DispatcherService.Invoke(() =>
            {
                for (int index = 0; index < totalDisplay; index++)
                {
                    var view = new ImageDisplayView();
                    var vm = new ImageDisplayViewModel();

                    Viewport2DVisual3D visual = Viewport2DVisualCreator.Create(view, vm, _displayType);

                    _ctrl3DViewModel.Add3DChildControl(visual);
                }

                DisplayCount = totalDisplay;
                // Resets the window so it covers the first DisplayCount items.
                DisplayTop = 0;
                DisplayBottom = totalDisplay;
                HideDisplays();
            });

            return true;
        }

        public void ReleaseDisplayAsync()
        {
            UIStatic.Processor.AddJob(new Lib.Processors.JobItem<bool>(ReleaseDisplays, true));
        }

        /// <summary>
        /// Removes every 3D child of this display type and unbinds the device; with no device,
        /// IsCanScroll refuses all scrolling until Init runs again.
        /// </summary>
        public bool ReleaseDisplays(bool param)
        {
            DispatcherService.Invoke(() =>
            {
                _ctrl3DViewModel.RemoveAll(_displayType);
                _selectedDevice = null;
                _dataCount = 0;
            });

            return true;
        }


        public void ShowDisplaysAsync()
        {
            // Scrolling is switched off before the job is queued, so wheel events cannot move
            // displays while they are being repositioned.
            _isEnableScroll = false;
            UIStatic.Processor.AddJob(new Lib.Processors.JobItem<bool>(ShowDisplays, true));
        }

        private bool ShowDisplays(bool param = true)
        {
            List<ViewPort3DAndViewModel> modelList = null;
            List<Point3D> displayPositions = null;

            DispatcherService.Invoke(() =>
            {
                modelList = _ctrl3DViewModel.GetViewPortAndVM(_displayType);
                // GetPositions also sets UpperLimit and BottomLimit, which SortDisplays needs
                // before any scroll.
                displayPositions = _displayPos.GetPositions(_cols, _rows);
            });

            // Grid placement runs between the two dispatcher calls, not inside either of them.
            DisplayPositioner.TranslateTransformGrid(modelList, displayPositions, 1);


            DispatcherService.Invoke(() =>
            {
                _isEnableScroll = true;
                // Scroll(0) renumbers the freshly placed grid without moving it.
                Scroll(0);
            });

            return true;
        }

        public void HideDisplays()
        {
            var displays = _ctrl3DViewModel.GetViewPortAndVM(_displayType);
            foreach (var display in displays)
            {
                // Moves each display to a fixed point away from the grid and disposes its content
                // view model.
                display.ChildControlVM.Transformation3D = new TranslateTransform3D(115, 50, -50);

                display.ChildControlVM.ContentViewModel.Dispose();
            }
        }
    }
}

#region NestedClasses
namespace MainView.Controls
{

    /// <summary>
    /// Computes the grid's scene positions and the vertical band within which scrolling wraps
    /// displays.
    /// </summary>
    internal class DisplayPositions
    {
        /// <summary>
        /// Spacing between neighbouring displays, used on both X and Y.
        /// </summary>
        private double _dispDistance = 2.05;
        private double _xStartPos = 0.0;
        private double _yStartPos = 0.0;
        private double _zStartPos = 0.0;

        public double UpperLimit { get; set; }
        public double BottomLimit { get; set; }
        public double MinMaxDistance => Math.Abs(UpperLimit - BottomLimit);

        public DisplayPositions()
        {
            SetDefaultStart();
        }

        public void SetStartPositions(double xStart, double yStart, double zStart)
        {
            _xStartPos = xStart;
            _yStartPos = yStart;
            _zStartPos = zStart;
        }

        public void SetDefaultStart()
        {
            _xStartPos = -4.1;
            _yStartPos = -5;
            _zStartPos = -11.5;
        }

        /// <summary>
        /// Positions are row-major: j steps rows toward higher Y and i steps columns along X.
        /// UpperLimit is the first row's Y and BottomLimit lies one spacing past the last row, so
        /// with the default start and 3 rows the band runs from -5 to 1.15, a height of 6.15.
        /// </summary>
        public List<Point3D> GetPositions(int xMaxCount, int yMaxCount)
        {
            List<Point3D> dPositions = new List<Point3D>();
            var zPosition = _zStartPos;

            var yPosition = _yStartPos;

            UpperLimit = yPosition;

            for (int j = 0; j < yMaxCount; j++)
            {
                var xPosition = _xStartPos;

                for (int i = 0; i < xMaxCount; i++)
                {
                    dPositions.Add(new Point3D(xPosition, yPosition, zPosition));
                    xPosition += _dispDistance;
                }

                yPosition += _dispDistance;
            }

            BottomLimit = yPosition;

            return dPositions;
        }
    }

    /// <summary>
    /// Snapshot of one scroll step as queued to DisplayProcessor.
    /// </summary>
    internal class DisplayScrollItem : Item, IDisposable
    {
        public List<ViewPort3DAndViewModel> ResetedDisplays { get; set; }
        public List<ViewPort3DAndViewModel> UnchangedDisplays { get; set; }

        public bool IsPageUp { get; set; }
        /// <summary>
        /// DisplayManager's top position after this step.
        /// </summary>
        public int DisplayTop { get; set; }
        public ProcessingEngine SelectedDevice { get; internal set; }
        public int DataCount { get; set; }

        public void Dispose()
        {

        }
    }

    /// <summary>
    /// Handles queued scroll and click items: it numbers displays with item positions and raises a
    /// data request for each reset display.
    /// </summary>
    internal class DisplayProcessor : ProcessingBaseExt
    {
        public event EventHandler<DisplayScrolledArgs> DisplayScrolledEvent;
        public event EventHandler<ScrollResultArgs> ScrollResultEvent;

        public DisplayProcessor(int bufferSize) : base(bufferSize, true)
        {
            _name = "SCROLL_Processor";
        }

        private long _dataCount;
        private bool _isEndNotFilled;

        private Control3D.Childs.ChildControlViewModel _selectedVM;

        /// <summary>
        /// Scrolling is allowed only while no display is recorded as fullscreen.
        /// </summary>
        public bool IsScrollEnabled => _selectedVM == null;

        protected override void ProcessItem(Item item)
        {
            if (item is DisplayScrollItem)
            {
                var param = item as DisplayScrollItem;
                Scroll(param);
            }
            else if (item is ClickItem clickItem)
            {
                // Becomes null when no display is fullscreen, which re-enables scrolling.
                _selectedVM = clickItem.Displays.FirstOrDefault(n => n.ChildControlVM.ContentViewModel.IsFullscreen)?.ChildControlVM;
            }
        }

        private void Scroll(DisplayScrollItem scrollItem)
        {
            _dataCount = scrollItem.DataCount;
            _isEndNotFilled = false;

            // Pending data requests from earlier steps are dropped, so only this step's positions
            // get loaded.
            scrollItem.SelectedDevice.History.RequestManager.DropPreviousRequests();

            if (scrollItem != null)
                CreateNewOrder(scrollItem.IsPageUp, scrollItem.ResetedDisplays, scrollItem.UnchangedDisplays, scrollItem.DisplayTop);

            // Reports whether any display slot fell past the last item.
            ScrollResultEvent(this, new ScrollResultArgs() { IsEndNotFilled = _isEndNotFilled });
        }

        /// <summary>
        /// Builds the order that matches descending new Y. On page up, wrapped displays have moved
        /// to the low-Y end and go last; on page down they go first. Display i then shows item
        /// topPos + i. Example: a 3 × 4 grid at top 0 wraps one row on page up, so top becomes 4,
        /// the two unchanged rows get 4..11 and the wrapped row gets 12..15.
        /// </summary>
        private void CreateNewOrder(bool isPageUp, List<ViewPort3DAndViewModel> resetedDisplays, List<ViewPort3DAndViewModel> unchangedDisplays, int topPos)
        {
            var displayList = new List<ViewPort3DAndViewModel>();

            if (isPageUp)
            {
                displayList.AddRange(unchangedDisplays);
                displayList.AddRange(resetedDisplays);

                for (int i = 0; i < displayList.Count; i++)
                {
                    ReNumber(displayList[i], topPos + i);
                }
            }
            else
            {
                displayList.AddRange(resetedDisplays);
                displayList.AddRange(unchangedDisplays);

                // On page down numbering runs from the end. The positions are the same either way;
                // only the order of the raised events differs.
                for (int i = displayList.Count - 1; i >= 0; i--)
                {
                    ReNumber(displayList[i], topPos + i);
                }
            }
        }

        internal void Reset()
        {

        }


        private void ReNumber(ViewPort3DAndViewModel display, int sourcePos)
        {
            // Negative positions get no data request.
            if (sourcePos >= 0 && sourcePos < _dataCount)
            {
                var vm = display.ChildControlVM.ContentViewModel as ImageDisplayViewModel;
                // Displays that kept their content are not requested again, so only wrapped or
                // freshly reset displays load data.
                if (vm.Status == Display.UpdateStatus.Reseted)
                {
                    DisplayScrolledEvent(this, new DisplayScrolledArgs { DisplayId = vm.ContentId, SourcePosition = sourcePos, DisplayVM = vm, Display = display });
                }
            }
            else if (sourcePos >= _dataCount)
            {
                _isEndNotFilled = true;
            }
        }
    }

    internal class ScrollResultArgs
    {
        /// <summary>
        /// True when a scroll step assigned some display a position at or past the item count.
        /// </summary>
        public bool IsEndNotFilled { get; set; }
        public bool IsEndCentered { get; set; }
    }
}
#endregion NestedClasses
