/*
 * Exposes playback commands, the selected frame, the frame count and the scene's start and end
 * time for the fullscreen player, and forwards commands to a VideoPlayerModel. When activated,
 * Update opens the request's main video file at its stored frame index; otherwise it hides the
 * view. Frames from the model are converted to BitmapImage, their index is copied into
 * SelectedFrameIndex, and the image is passed on through ImageIsReady to whichever display
 * subscribed.
 */
using Core.CoreInterface.Structures;
using Core.Image;
using Core.Processes.Structures;
using DataBase.Structures;
using Lib.Command;
using Logger;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace MainView.Controls.Display.VideoPlayer
{
    /// <summary>
    /// Carries a frame read by VideoPlayerModel together with its index; the receiving handler
    /// disposes the image.
    /// </summary>
    public class ImageEventArgs
    {
        public long Index { get; set; }
        public CVImage Image { get; set; }
    }




    public class VideoPlayerViewModel : InotifyBase
    {
        #region members
        private RequestedData? _requestedData;
        private long _indexCount;
        private long _selectedFrameIndex;
        private VideoPlayerModel _videoPlayer = new VideoPlayerModel();



        #endregion members
        #region properties
        public ICommand PlayCommand { get; set; }

        /// <summary>
        /// Playing started by user
        /// </summary>
        public void Play(object parameters)
        {
            // Starts from the selected frame, which follows playback, so playing after Stop
            // continues from the last shown frame.
            _videoPlayer.StartGrabAsync(SelectedFrameIndex);
        }


        public ICommand PlayBackCommand { get; set; }
        public void PlayBack(object parameters)
        {
            _videoPlayer.StartReverseGrabAsync(SelectedFrameIndex);
        }


        public ICommand StopCommand { get; set; }
        public void Stop(object parameters)
        {
            _videoPlayer.StopGrabAsync();
        }

        public ICommand SelectCommand { get; set; }
        /// <summary>
        /// Shows the single frame at SelectedFrameIndex and leaves the model in single mode.
        /// </summary>
        public void Select(object parameters)
        {
            _videoPlayer.RequestOneAsync(SelectedFrameIndex);
        }



        public long IndexCount
        {
            get
            {
                return _indexCount;
            }
            set
            {
                _indexCount = value;
                NotifyPropertyChanged(nameof(IndexCount));
            }
        }

        /// <summary>
        /// Notifies only on a change. It is set both from the bound view and by each delivered
        /// frame.
        /// </summary>
        public long SelectedFrameIndex
        {
            get => _selectedFrameIndex;
            set
            {
                if (_selectedFrameIndex != value)
                {
                    _selectedFrameIndex = value;
                    NotifyPropertyChanged(nameof(SelectedFrameIndex));
                }
            }
        }

        private DateTime _startDate;
        public DateTime StartDate
        {
            get
            {
                return _startDate;
            }
            set
            {
                _startDate = value;
                NotifyPropertyChanged(nameof(StartDate));
            }
        }

        private DateTime _endDate;
        public DateTime EndDate
        {
            get
            {
                return _endDate;
            }
            set
            {
                _endDate = value;
                NotifyPropertyChanged(nameof(EndDate));
            }
        }

        public event EventHandler<BitmapImage>? ImageIsReady;

        /// <summary>
        /// The whole statistics list from the last Update; Dispose clears it.
        /// </summary>
        private ObservableCollection<HistoryData>? _statisticsData { get; set; }



        public VideoPlayerViewModel()
        {
            PlayCommand = new RelayCommand(Play);

            PlayBackCommand = new RelayCommand(PlayBack);

            StopCommand = new RelayCommand(Stop);

            SelectCommand = new RelayCommand(Select);  
        }



        #endregion methods


        private Visibility _visibility = Visibility.Hidden;
        public Visibility Visibility
        {
            get
            {
                return _visibility;
            }
            set
            {
                _visibility = value;
                NotifyPropertyChanged(nameof(Visibility));
            }
        }

        /// <summary>
        /// Runs inside the model's processing loop. The CVImage is disposed right after conversion,
        /// so subscribers receive only the BitmapImage.
        /// </summary>
        private void OnImageIsReady(object? sender, ImageEventArgs arg)
        {
            var bitmapImage = arg.Image.ConvertToBitmapImage();
            this.SelectedFrameIndex = arg.Index;
            arg.Image.Dispose();
            
            ImageIsReady?.Invoke(this, bitmapImage);
        }


        /// <summary>
        /// Entries of the statistics list that have the request's scene number.
        /// </summary>
        private List<HistoryData>? _sceneStatisticsData { get; set; }


        /// <summary>
        /// get all items of the scene and get the date
        /// </summary>
        private void GetSceneStaistics()
        { 
            // The start time falls back to the request's own creation time when no entry shares
            // its scene. The end time adds the video duration, for example 10000 ms for 250 frames
            // at 25 fps, which needs the file already opened by Init.
            if (_statisticsData != null)
            {
                long sceneNr = _requestedData!.Request!.HistoryInfo.SceneNr;

                _sceneStatisticsData = _statisticsData.Where(n => n.SceneNr == sceneNr).ToList();
                StartDate = _sceneStatisticsData.FirstOrDefault()?.CreationTime ?? _requestedData.Request.HistoryInfo.CreationTime;
                EndDate = StartDate.AddMilliseconds(_videoPlayer.GetDurationMs());
                IndexCount = _videoPlayer.GetFrameCount();
            }
        }

        /// <summary>
        /// A null request changes nothing, not even visibility. When active, the handler is removed
        /// before being added, so repeated activations keep one subscription. Init runs before
        /// GetSceneStaistics because duration and frame count come from the opened file.
        /// </summary>
        internal void Update(bool isActive, RequestedData? requestedData, ObservableCollection<HistoryData>? statisticsData)
        {
            if (requestedData != null)
            {
                _requestedData = requestedData;
                _statisticsData = statisticsData;

                if (isActive)
                {
                    // The main file lies in the history entry's folder, and its Index is the first
                    // frame requested.
                    string pathName = System.IO.Path.Combine(
                        requestedData.Request!.HistoryInfo.FolderPath,
                        requestedData.Request!.HistoryInfo.MainFile.FileName
                        );

                    long index = requestedData.Request!.HistoryInfo.MainFile.Index;

                    _videoPlayer.ImageIsReady -= OnImageIsReady;
                    _videoPlayer.ImageIsReady += OnImageIsReady;
                    _videoPlayer.Init(pathName, index);
                    GetSceneStaistics();

                    Visibility = Visibility.Visible;
                }
                else
                {
                    // Once the handler is removed the model has no subscriber, so its next read
                    // switches it to single mode and continuous playback stops.
                    Visibility = Visibility.Hidden;
                    _videoPlayer.ImageIsReady -= OnImageIsReady;
                }
            }

        }

        /// <summary>
        /// Clears only the statistics reference; the model and its loop keep running.
        /// </summary>
        internal void Dispose()
        {
            _statisticsData = null;
        }
    }
}
