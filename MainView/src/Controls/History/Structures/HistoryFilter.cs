/*
 * Filter settings built by HistoryVM for one request: tag and confidence, date with time of day,
 * device and areas. SelectedAreas is the view model's live collection, and UpdateAreaSelector is
 * called back by UpdateProcessor with each display image.
 */
using MainView.Controls.ReportControl.Structures;
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Media.Imaging;
using UIControls.AreaSelector;

namespace MainView.Controls.History.Structures
{
    class HistoryFilter
    {
        public double Confidence { get; set; }
        public string TagId { get; set; }
        public DateTime DateTime { get; set; }
        public ObservableCollection<SelectedRect> SelectedAreas { get; set; }
        public string DeviceId { get; set; }
        public Func<BitmapImage,bool> UpdateAreaSelector;
       
    }
}
