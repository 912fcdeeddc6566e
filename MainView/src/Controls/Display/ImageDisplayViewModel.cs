/*
 * Presents one captured image with its change percentage, capture time, info text and contour
 * bounding boxes, and can switch into a video player for the same recording. Update loads a
 * RequestedData on the UI thread, using a ready BitmapImage or converting the raw image, and
 * derives rectangles from the contour metadata. Setting IsFullscreen hands the request to the
 * static player shared by every instance. Frames the player produces replace ImageSource until
 * fullscreen is left and Update reloads the stored request. Reset and Dispose clear the display
 * and detach it from the shared player.
 */
using Core.Capture;
using Core.Image;
using Core.Processes.Structures;
using Core.Wrapper;
using DataBase.Structures;
using Lib;
using Lib.Command;
using Lib.Ip;
using Lib.StringConverters;
using Lib.SystemComponentModel;
using Lib.ViewModel.Interfaces;
using MainView.Controls.Display.VideoPlayer;
using MainView.Helper;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Point = System.Drawing.Point;
using Rectangle = System.Drawing.Rectangle;

namespace MainView.Controls.Display
{
    public class ImageDisplayViewModel : InotifyBase, IDisplayViewModel, IDisposable
    {
        #region members
        /// <summary>
        /// One player view model and one view exist for the whole process, so every display
        /// instance drives the same player; each constructor binds the view to it again.
        /// </summary>
        public static VideoPlayerViewModel PlayerVM { get; set; } = new VideoPlayerViewModel();
        private static VideoPlayerView _playerView { get; set; } = new VideoPlayerView();
        /// <summary>
        /// Last request shown, or null after Reset; while it is null, fullscreen toggling does
        /// nothing and the getters below return null.
        /// </summary>
        private RequestedData? _requestedData;
        private ObservableCollection<HistoryData> _statisticsData = null!;
        private bool _isMouseOver;
        private long? _sourcePosition;
        private bool _isProcessing;
        private BitmapImage? _imageSource;
        private DateTime? _captureDate;
        private string? _difference;
        private string? _info;
        private string? _tagAnn;
        private string? _tagUser;

        #endregion
        #region properties

        /// <summary>
        /// Set to Ready by Update and to Reseted by Reset, with no change notification. Reset
        /// checks it to skip the clearing work when nothing has been loaded since the last reset.
        /// </summary>
        public UpdateStatus Status { get; set; }

        /// <summary>
        /// Replaced by a new 32-digit GUID string on every Reset, including repeated ones.
        /// </summary>
        public string ContentId { get; set; }
        = null!;

        /// <summary>
        /// Filled only by AddRectangles from contour point lists; Update fills Rectangles instead.
        /// </summary>
        public ObservableCollection<List<Point>> Polygons { get; set; }
        = new ObservableCollection<List<Point>>();

        /// <summary>
        /// Update only appends to this collection; Reset and entering fullscreen are what empty it.
        /// </summary>
        public ObservableCollection<Rectangle> Rectangles { get; set; }
        = new ObservableCollection<Rectangle>();


        /// <summary>
        /// Reset runs here, so a new instance starts with cleared fields and its own ContentId.
        /// </summary>
        public ImageDisplayViewModel()
        {
            _playerView.DataContext = PlayerVM;
            Reset();

            MouseEnterCommand = new RelayCommand(MouseEnter);
            MouseLeaveCommand = new RelayCommand(MouseLeave);
        }


        public ICommand MouseEnterCommand { get; set; }
        public void MouseEnter(object parameters)
        {
            IsMouseOver = true;
        }

        public ICommand MouseLeaveCommand { get; set; }
        public void MouseLeave(object parameters)
        {
            IsMouseOver = false;
        }


        public bool IsMouseOver
        {
            get => _isMouseOver;
            set
            {
                _isMouseOver = value;
                NotifyPropertyChanged(nameof(IsMouseOver));
            }
        }
        /// <summary>
        /// Computed from ImageSource and has no change notification of its own.
        /// </summary>
        public bool HasContent
        {
            get => ImageSource != null;
        }
        public long? SourcePosition
        {
            get => _sourcePosition;
            set
            {
                _sourcePosition = value;
                NotifyPropertyChanged(nameof(SourcePosition));
            }
        }
        public bool IsProcessing
        {
            get => _isProcessing;
            set
            {
                _isProcessing = value;
                NotifyPropertyChanged(nameof(IsProcessing));
            }
        }

        private void OnImageIsReady(object? sender, BitmapImage e)
        {
            DispatcherService.Invoke(() =>
            {
                ImageSource = e;
            });
        }

        public BitmapImage? ImageSource
        {
            get => _imageSource;
            set
            {
                _imageSource = value;
                NotifyPropertyChanged(nameof(ImageSource));
            }
        }


        public DateTime? CaptureDate
        {
            get => _captureDate;
            set
            {
                _captureDate = value;
                NotifyPropertyChanged(nameof(CaptureDate));
            }
        }

        public string? Difference
        {
            get => _difference;
            set
            {
                _difference = value;
                NotifyPropertyChanged(nameof(Difference));
            }
        }

        public string? Info
        {
            get => _info;
            set
            {
                _info = value;
                NotifyPropertyChanged(nameof(Info));
            }
        }

        public string? TagAnn
        {
            get => _tagAnn;
            set
            {
                _tagAnn = value;
                NotifyPropertyChanged(nameof(TagAnn));
            }
        }

        public string? TagUser
        {
            get => _tagUser;
            set
            {
                _tagUser = value;
                NotifyPropertyChanged(nameof(TagUser));
            }
        }

        private bool _isFullscreen;
        /// <summary>
        /// Acts only on a real change, so setting the same value twice cannot subscribe to the
        /// player twice. The flag still changes when OnFullscreenChanged returns early because no
        /// request is loaded.
        /// </summary>
        public bool IsFullscreen
        {
            get
            {
                return _isFullscreen;
            }
            set
            {
                if (_isFullscreen != value)
                {
                    _isFullscreen = value;
                    OnFullscreenChanged(value);
                    NotifyPropertyChanged(nameof(IsFullscreen));
                }
            }
        }

        public long? GetSceneNr()
        {
            return _requestedData?.Request?.HistoryInfo.SceneNr;
        }

        public HistoryData? GetHistoryData()
        {
            return _requestedData?.Request?.HistoryInfo;
        }

        /// <summary>
        /// On entering, the shown image is stored in the request so that leaving restores it
        /// through Update rather than keeping the last player frame; rectangles are cleared because
        /// they belong to the still image. On leaving, the handler is removed before Update runs,
        /// so player frames stop replacing the restored image. In both cases the shared player gets
        /// the new state last.
        /// </summary>
        private void OnFullscreenChanged(bool isFullscreen)
        {
            if (_requestedData == null) return;
            if (isFullscreen)
            {
                _requestedData!.BitmapImage = this.ImageSource;
                PlayerControl = _playerView;
                PlayerVM.ImageIsReady += OnPlayerImageIsReady;
                Rectangles.Clear();
            }
            else
            {
                PlayerControl = null;
                PlayerVM.ImageIsReady -= OnPlayerImageIsReady;
                this.Update(_requestedData!, this._statisticsData);
            }
            PlayerVM.Update(isFullscreen, _requestedData!, _statisticsData!);
        }

        /// <summary>
        /// Frames come from the player model's processing loop, so the assignment is marshalled
        /// through the dispatcher.
        /// </summary>
        private void OnPlayerImageIsReady(object? sender, BitmapImage e)
        {
            DispatcherService.Invoke(() =>
            {
                ImageSource = e;
            });
        }

        private FrameworkElement? _playerControl;
        public FrameworkElement? PlayerControl
        {
            get
            {
                return _playerControl;
            }
            set
            {
                _playerControl = value;
                NotifyPropertyChanged(nameof(PlayerControl));
            }
        }



        #endregion methods

        /// <summary>
        /// Replaces the polygon list with the point list of each given contour.
        /// </summary>
        public void AddRectangles(List<Contour> contours)
        {
           
            if (this.Polygons != null)
            {
                Polygons.Clear();
                foreach (var contour in contours)
                {
                    Polygons.Add(contour.ContourPoints);
                }
            }
        }

        /// <summary>
        /// When processing ends, the info text is cleared only if a request is loaded. The flag is
        /// also written into that request, so a later Update restores the same state.
        /// </summary>
        public void UpdateState(bool isProcessing)
        {
            IsProcessing = isProcessing;
            if (_requestedData != null)
            {
                _requestedData.IsProcessing = isProcessing;
                if (!isProcessing)
                {
                    Info = string.Empty;
                }
            }
        }


        /// <summary>
        /// The request is stored before dispatching, so the getters see it at once; everything else
        /// runs on the UI thread. A BitmapImage in the request takes precedence over converting
        /// Image. If neither is set, the previous ImageSource is kept and rectangles are still
        /// derived from the new request's contours.
        /// </summary>
        internal void Update(RequestedData requestedData, ObservableCollection<HistoryData> statisicsData)
        {
            this._requestedData = requestedData;

            DispatcherService.Invoke(() =>
            {
                _statisticsData = statisicsData;

                if (requestedData.BitmapImage != null)
                {
                    this.ImageSource = requestedData.BitmapImage;
                }
                else if (requestedData.Image != null)
                {
                    this.ImageSource = requestedData.Image.ConvertToBitmapImage();
                } 

                if (this.ImageSource != null)
                {                
                    this.SourcePosition = requestedData.Request.SourcePosition;
                    HistoryData historyData = requestedData.Request.HistoryInfo;

                    // MetaInfo is deserialized once from its stored string and cached on the
                    // history entry for later calls.
                    if (historyData.MetaInfo == null)
                    {
                        historyData.MetaInfo = MetaInfoConverter.StringToMetaInfo(historyData.MetaInfoSerialized);
                    }

                    foreach (Contour contour in historyData.MetaInfo.Contours)
                    {
                        // Contours for which no bounding rectangle is returned are skipped.
                        Rectangle? rectangle = Statistics.GetBoundingRect(contour.ContourPoints.ToArray());
                        if (rectangle.HasValue)
                        {
                            this.Rectangles.Add(rectangle.Value);
                        }
                    }
                }
                // Set even when there is no image. With N2, a DiffPerc of 12.345 shows as Change:
                // 12.35% in the current culture's number format.
                Difference = $"Change: {requestedData.Request.HistoryInfo.DiffPerc.ToString("N2")}%";

                CaptureDate = requestedData.Request.CaptureDateTime;
                Info = requestedData.Info;
                Status = UpdateStatus.Ready;

                IsProcessing = requestedData.IsProcessing;
            });
        }

        /// <summary>
        /// ContentId and Rectangles are renewed on every call, the other fields only when the
        /// status is not already Reseted. Because the player is static, its Dispose drops the
        /// statistics reference for every display.
        /// </summary>
        internal void Reset()
        {
            ContentId = Guid.NewGuid().ToString("N");
            if (Status != UpdateStatus.Reseted)
            {
                _requestedData = null;
                Status = UpdateStatus.Reseted;

                this.Difference = null;
                this.CaptureDate = null;
                this.ImageSource = null;
                this.TagAnn = null;
                this.TagUser = null;
                Polygons.Clear();
                this.SourcePosition = null;
                Info = string.Empty;

                PlayerVM.ImageIsReady -= OnPlayerImageIsReady;
                PlayerVM.Dispose();
                IsProcessing = false;
            }
            Rectangles.Clear();

        }

        #region Dispose
        /// <summary>
        /// Disposing only resets this display; the shared player and view remain.
        /// </summary>
        public void Dispose()
        {
            Reset();
        }

        #endregion Dispose

    }
}
