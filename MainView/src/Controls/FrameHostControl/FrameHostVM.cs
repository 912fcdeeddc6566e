/*
 * Backs a frame-host control: it holds a collection of frames and the one currently selected, and
 * turns a double-click into an event. Setting SelectedFrame raises SelectedChangedEvent with the
 * new element and then notifies bindings. The view's double-click reaches MouseDoubleClick through
 * MouseDoubleClickCommand.
 */
using Core.CoreInterface;
using Core.CoreInterface.Structures;
using Core.Recording;
using Lib.Command;
using Logger;
using MainView.Controls.VideoDisplay;
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
namespace MainView.Controls.FrameHostControl
{
    public class FrameHostVM : InotifyBase
    {
        private FrameworkElement _selected;
        public ObservableCollection<FrameworkElement> Frames { get; set; } = new ObservableCollection<FrameworkElement>();
        private Visibility _visibProp = Visibility.Collapsed;

        public event EventHandler<EventArgs> DoubleClickEvent;
        public ICommand MouseDoubleClickCommand { get; set; }

        public FrameHostVM()
        {  
            MouseDoubleClickCommand = new RelayCommand(MouseDoubleClick);
        }
        
        /// <summary>
        /// Any exception thrown while raising DoubleClickEvent, including one thrown by a
        /// subscriber, is logged here and not passed on to the caller.
        /// </summary>
        public void MouseDoubleClick(object parameters)
        {
            try
            {
                DoubleClickEvent.Invoke(this, new EventArgs());
            }
            catch (Exception ex)
            {
                Logging.Log(ex);
            }
        }
        public event EventHandler<SelectedItemArgs> SelectedChangedEvent;
        public FrameworkElement SelectedFrame
        {

            get { return _selected; }
            // The event and the change notification fire on every assignment, even when the same
            // element is assigned again; subscribers see the new value before bindings are
            // notified.
            set
            {
                _selected = value;
                if (SelectedChangedEvent != null)
                {
                    SelectedChangedEvent.Invoke(this, new SelectedItemArgs() { Selected = value});
                    
                }
                NotifyPropertyChanged("SelectedFrame");
            }
        }
        public Visibility Visibility
        {
            get { return _visibProp; }
            set
            {
                _visibProp = value;              
                NotifyPropertyChanged("Visibility");
            }
        }
        
    }
    /// <summary>
    /// Event data naming the newly selected frame element.
    /// </summary>
    public class SelectedItemArgs
    {
        public FrameworkElement Selected { get; set; }
    }
}
