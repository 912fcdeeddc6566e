/*
 * Backs a loading indicator. LoadCommand runs LoadConfig, which marks the view model busy and
 * raises StartLoadEvent so a listener can begin the load. The listener later reports progress
 * through UpdateControl. UpdateControl goes through the dispatcher, so it can be called from a
 * worker thread, and it sets IsLoading, LoadMessage and LoadVisibility from the reported status
 * and error. IsLoading is the shared flag that stops a second start while one load is running.
 */
using Connection.Extensions;
using MainView.Helper;
using Lib.Command;
using Lib.SystemComponentModel;
using System;
using System.Windows;
using System.Windows.Input;

namespace MainView.Controls.LoadControl
{
    public class LoaderViewModel : InotifyBase
    {
        public LoaderViewModel()
        {
            // Starts idle so the first LoadCommand is accepted.
            IsLoading = false;
            LoadCommand = new RelayCommand(LoadConfig);
        }

        public event EventHandler<EventArgs> StartLoadEvent;
        public event EventHandler<EventArgs> StopLoadEvent;

        bool _isLoading;
        string _loadMessage;

        Visibility _loadVisibility;

        public bool IsLoading
        {
            get
            {
                return _isLoading;
            }
            set
            {
                // Raises a change notification only when the value differs, so repeated reports of
                // the same state do not refresh bindings.
                if (_isLoading != value)
                {
                    _isLoading = value;
                    NotifyPropertyChanged(nameof(IsLoading));
                }
            }
        }

        public string LoadMessage
        {
            get
            {
                return _loadMessage;
            }
            set
            {
                _loadMessage = value;
                NotifyPropertyChanged(nameof(LoadMessage));
            }
        }

        public Visibility LoadVisibility
        {
            get
            {
                return _loadVisibility;
            }
            set
            {
                _loadVisibility = value;
                NotifyPropertyChanged(nameof(LoadVisibility));
            }
        }

        #region Commands

        public ICommand LoadCommand
        {
            get; set;
        }
        public void LoadConfig(object parameters)
        {
            try
            {
                // Ignores the command while a load is in progress. IsLoading is cleared again only
                // by UpdateControl or by the catch below.
                if (!IsLoading)
                {
                    IsLoading = true;
                    if (StartLoadEvent != null)
                    {
                        StartLoadEvent.Invoke(this, new EventArgs());
                    }
                }
            }
            catch (Exception ex)
            {
                // If a StartLoadEvent handler throws, its message is shown and the flag is cleared
                // so the user can start again.
                LoadMessage = ex.Message;
                IsLoading = false;
            }
        }
        #endregion CommandMethodes

        public void UpdateControl(eLoadStatus status, Exception error)
        {
            DispatcherService.Invoke(() =>
            {
                // WORKING sets IsLoading to true. Any other status, FINISHED included, clears it,
                // which lets LoadConfig start a new load.
                IsLoading = status == eLoadStatus.WORKING;
                // Clears the previous message first, so an old error disappears once a report
                // arrives without one.
                LoadMessage = null;
                if(error!=null)
                {
                    LoadMessage = error.Message;
                }

                // Only FINISHED hides the indicator; every other status shows it.
                if(status== eLoadStatus.FINISHED)
                {
                    LoadVisibility = Visibility.Hidden;
                }
                else
                {
                    LoadVisibility = Visibility.Visible;
                }
            });
        }
    }
}
