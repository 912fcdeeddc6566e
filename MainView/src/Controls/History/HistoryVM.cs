/*
 * View model of the history screen: it gathers the filter inputs (date, time, tag and confidence,
 * device and selected areas) and, while the screen is visible, turns each change into a new
 * HistoryFilter for HistoryModel. Becoming visible resets the inputs, shows the displays and
 * applies the filter, and becoming hidden releases the model. The model writes its results back
 * through SelectedHistoryDatas, TopDate, BottomDate, AreaEntriesCount and SelectedImage.
 */
using Core.CoreInterface;
using Core.ImagingCore;
using DataBase.Structures;
using Lib.SystemComponentModel;
using MainView.Control3D;
using
 MainView.Controls.ContentFilter;
using MainView.Controls.DevicesControl;
using MainView.Controls.History.Structures;
using MainView.Controls.History.Updater;
using MainView.Helper;
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

using UIControls.AreaSelector;


namespace MainView.Controls.History
{
    public class HistoryVM: InotifyBase
    {
        public ContentFilterViewModel ContentFilterVM { get; set; }
        public DevicesVM DevicesViewModel { get; set; }
        DateTime _SelectedDate = DateTime.Now;
        DateTime _selectedTime = DateTime.Now;
        DateTime _topDate = DateTime.Now;
        DateTime _bottomDate = DateTime.Now;
        HistoryModel _historyModel;
        string _selectedTag;
        double _tagConfidence;
        /// <summary>
        /// Device id used for filtering; while it is null, OnFilterChanged does nothing.
        /// </summary>
        string _selectedDevideId;
        BitmapSource _selectedImage;
        ObservableCollection<SelectedRect> _selectedAreas;
        ObservableCollection<HistoryData> _selectedHistoryDatas;

        /// <summary>
        /// SelectedAreas is assigned through its property so the collection-change handler is
        /// attached from the start.
        /// </summary>
        public HistoryVM(DevicesVM devicesViewModel, Control3DViewModel control3d)
        {
            _historyModel = new HistoryModel(this, control3d);
            DevicesViewModel = devicesViewModel;
            CoreStatic.SelectedEngineChangedEvent += OnDeviceSelected;
            ContentFilterVM = new ContentFilterViewModel();
            ContentFilterVM.TagSelectedEvent += OnTagSelected;
            SelectedAreas = new ObservableCollection<SelectedRect>();
        }
        /// <summary>
        /// Date is reset to now. The date change is announced directly, not through the setter, so
        /// no filter is built here; OnVisibleChanged applies the filter afterwards.
        /// </summary>
        private void Init()
        {
            _SelectedDate = DateTime.Now;
            _selectedDevideId = CoreStatic.GetSelectedId();
            ContentFilterVM.UpdateControl();
            NotifyPropertyChanged("SelectedDate");
        }
        private void OnTagSelected(object sender, SelectedTagArgs e)
        {
            _selectedTag = e.TagId;
            _tagConfidence = e.Confidence;
            OnFilterChanged();
        }

        /// <summary>
        /// The image and areas of the previous device are cleared. Assigning a new area collection
        /// does not refilter by itself, so the filter is rebuilt explicitly.
        /// </summary>
        private void OnDeviceSelected(object sender, SelectedProcessingEngEventArgs e)
        {
            _selectedDevideId = e.GetDeviceId();
            SelectedImage = null;
            SelectedAreas = new ObservableCollection<SelectedRect>();
            OnFilterChanged();
        }

        /// <summary>
        /// Passed into each filter as its area-selector callback; only the first non-null image is
        /// taken, and the result is always true.
        /// </summary>
        public bool UpdateAreaSelector(BitmapImage image)
        {
            
            if (SelectedImage == null && image != null)
            {
                DispatcherService.Invoke(() => {
                    SelectedImage = image;
                });
            }
            return true;
        }

        public DateTime SelectedDate
        {
            get
            {
                return _SelectedDate;
            }
            set
            {
                // Only a real change rebuilds the filter, and the filter is built before bindings
                // are notified.
                if (_SelectedDate != value)
                {
                    _SelectedDate = value;
                    OnFilterChanged();
                    NotifyPropertyChanged("SelectedDate");
                }
            }
        }

        public DateTime SelectedTime
        {
            get
            {
                return _selectedTime;
            }
            // Every assignment, even of the same time, repositions the displays through the model;
            // the filter is not rebuilt and no new statistics are requested.
            set
            {
                _selectedTime = value;

                _historyModel.OnTimeChanged(value);
                

                NotifyPropertyChanged("SelectedTime");
            }
        }
        public DateTime TopDate
        {
            get
            {
                return _topDate;
            }
            set
            {
                _topDate = value;
                NotifyPropertyChanged("TopDate");
            }
        }
        public DateTime BottomDate
        {
            get
            {
                return _bottomDate;
            }
            set
            {
                _bottomDate = value;
                NotifyPropertyChanged("BottomDate");
            }
        }
        public BitmapSource SelectedImage
        {
            get { return _selectedImage; }
            set
            {
                _selectedImage = value;
                NotifyPropertyChanged("SelectedImage");
            }
        }
        public ObservableCollection<SelectedRect> SelectedAreas
        {
            get
            {
                return _selectedAreas;
            }
            // The handler moves from the old collection to the new one, so only edits to the
            // current collection trigger refiltering; null is accepted.
            set
            {
                if(_selectedAreas != null)
                    _selectedAreas.CollectionChanged -= OnAreasCollectionChanged;
                
                _selectedAreas = value;

                if (_selectedAreas != null)
                    _selectedAreas.CollectionChanged += OnAreasCollectionChanged;

                NotifyPropertyChanged("SelectedAreas");
            }
        }

        /// <summary>
        /// Any add, remove, replace or reset of the areas rebuilds the filter.
        /// </summary>
        private void OnAreasCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            OnFilterChanged();
        }

        int _areaEntriesCount;
        public int AreaEntriesCount
        {
            get { return _areaEntriesCount; }
            set
            {
                _areaEntriesCount = value;
                NotifyPropertyChanged("AreaEntriesCount");
            }
        }

        public ObservableCollection<HistoryData> SelectedHistoryDatas
        {
            get
            {
                return _selectedHistoryDatas;
            }
            set
            {
                _selectedHistoryDatas = value;
                NotifyPropertyChanged("SelectedHistoryDatas");
            }
        }

        /// <summary>
        /// The date comes from SelectedDate and the time of day from SelectedTime, to the second: a
        /// time of 13:45:10.500 gives 13:45:10 on the selected day. The filter refers to the live
        /// SelectedAreas collection rather than a copy of it.
        /// </summary>
        public void OnFilterChanged()
        {
            if (VisibProp == Visibility.Visible && _selectedDevideId != null)
            {
                DateTime dateTime = new DateTime(SelectedDate.Year, SelectedDate.Month, SelectedDate.Day, SelectedTime.Hour, SelectedTime.Minute, SelectedTime.Second);
                HistoryFilter filter = new HistoryFilter() 
                {
                    Confidence = _tagConfidence, 
                    TagId = _selectedTag, 
                    DateTime = dateTime, 
                    SelectedAreas = SelectedAreas, 
                    DeviceId = _selectedDevideId, 
                    UpdateAreaSelector = UpdateAreaSelector };
                _historyModel.UpdateFilter(filter);
            }
        }
        private Visibility _visibProp = Visibility.Collapsed;
        public Visibility VisibProp
        {
            get { return _visibProp; }
            set
            {
                // Only a real change of visibility initialises or releases the model.
                if (_visibProp != value)
                {
                    _visibProp = value;
                    OnVisibleChanged(value == Visibility.Visible);
                    NotifyPropertyChanged("VisibProp");
                }
            }
        }

        /// <summary>
        /// Init runs first so the device id and date are in place before the displays are shown and
        /// the filter is built.
        /// </summary>
        public void OnVisibleChanged(bool visible)
        {
            if (visible)
            {
                Init();
                _historyModel.Init();
                OnFilterChanged();
            }
            else
            {
                _historyModel.Release();
            }
        }
    }
}
