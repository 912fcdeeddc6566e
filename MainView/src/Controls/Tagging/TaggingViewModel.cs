/*
 * Shows the state of the global data tagger and keeps a two-way on/off switch in step with the
 * saved tagging setting. IsActive starts from the IsTaggingEnabled setting and follows its
 * changes, and setting IsActive from the view writes the value back and saves it only when it
 * differs, so a change coming from the settings does not trigger a second save. Tagger status
 * events are turned into date, status text, counts, a percentage and a busy flag, all set on the
 * dispatcher thread.
 */
using Core.CoreInterface;
using Core.CoreInterface.Structures;
using Core.Settings;
using Core.Tagging;
using Exceptions;
using Lib.Command;
using Lib.SettingsTools;
using Logger;
using System;
using System.Windows.Input;
using System.Windows.Threading;

namespace MainView.Controls.Tagging
{
    public class TaggingViewModel : InotifyBase
    {
        #region Private Members
        private Core.Settings.SoftwareSettings _sofftwareSettings;
        /// <summary>
        /// The shared tagger from CoreStatic; its status events drive every display property below.
        /// </summary>
        private DataTagger _tagger;

        private string _info;
        private string _statusInfo;
        private string _status;
        private bool _isActive = false;
        private bool _isRotate = false;
        private double _percent = 0.0D;
        #endregion // Private Members

        #region Commands

        public ICommand StartStopCommand { get; set; }

        #endregion // Commands

        #region Constructor
        /// <summary>
        /// Assigning IsActive from the setting runs OnIsActiveChanged, which finds the values equal
        /// and does not save; a false setting matches the default and changes nothing.
        /// </summary>
        public TaggingViewModel()
        {
            _sofftwareSettings = CoreStatic.SoftwareSettings;
            _tagger = CoreStatic.Tagger;
            _tagger.StatusChanged += OnStatusChanged;
            IsActive = _sofftwareSettings.IsTaggingEnabled.Value;
            _sofftwareSettings.IsTaggingEnabled.ValueChangedEvent += OnIsEnabledChanged;
        }

        private void OnIsEnabledChanged(object sender, SettingsChangedArgs<bool> e)
        {
            IsActive = e.NewValue;
        }

        /// <summary>
        /// Builds the date text on the raising thread and sets the bound properties on the UI
        /// thread. While tagging is on, or when there is nothing to tag, Info shows the recording
        /// date, or is empty without one; otherwise it reads "Stopped".
        /// </summary>
        private void OnStatusChanged(object sender, TaggingStatusEventArgs e)
        {
            string infoString = e.RecordingDate == null ? "" : "DATE : " + e.RecordingDate.Value.Date.ToString("yyyy MM dd");
            MainView.Helper.DispatcherService.Invoke(() =>
            {
                Info = IsActive || e.TotalCount == 0 ? infoString : "Stopped";
                StatusInfo = e.StatusInfo;
                // Shows the total first, then the current count, such as "200 / 50".
                Status = e.TotalCount.ToString() + " / " + e.CurrentCount.ToString();
                // The added 0.001 keeps a zero total from dividing by zero, giving 0; with 50 of
                // 200 the result is about 24.9999.
                Percent = 100.0 * e.CurrentCount / (e.TotalCount + 0.001);
                IsRotate = e.IsActive;
            });
        }
        #endregion // Constructor

        #region Properties
        public string Info
        {
            get { return _info; }
            set
            {
                _info = value;
                this.NotifyPropertyChanged(nameof(Info));
            }
        }

        public string StatusInfo
        {
            get { return _statusInfo; }
            set
            {
                _statusInfo = value;
                this.NotifyPropertyChanged(nameof(StatusInfo));
            }
        }

        public string Status
        {
            get { return _status; }
            set
            {
                _status = value;
                this.NotifyPropertyChanged(nameof(Status));
            }
        }

        /// <summary>
        /// Only a real change goes on to OnIsActiveChanged and the notification, so setting the
        /// same value again neither saves nor notifies.
        /// </summary>
        public bool IsActive
        {
            get { return _isActive; }
            set
            {
                if (this.IsActive != value)
                {
                    _isActive = value;
                    OnIsActiveChanged(value);
                    this.NotifyPropertyChanged(nameof(IsActive));
                }
            }
        }

        /// <summary>
        /// Follows the tagger's own active flag from status events, separate from the IsActive
        /// switch.
        /// </summary>
        public bool IsRotate
        {
            get { return _isRotate; }
            set
            {
                if (this.IsRotate != value)
                {
                    _isRotate = value;
                    this.NotifyPropertyChanged(nameof(IsRotate));
                }
            }
        }

        /// <summary>
        /// Writes the switch back to the software settings and saves it only when the stored value
        /// differs. Errors go to the error handler with false as its second argument.
        /// </summary>
        private void OnIsActiveChanged(bool value)
        {
            try
            {
                if (_sofftwareSettings.IsTaggingEnabled.Value != value)
                {
                    _sofftwareSettings.IsTaggingEnabled.Value = value;
                    _sofftwareSettings.IsTaggingEnabled.Save();
                }
            }
            catch (Exception ex)
            {
                ErrorHandler.Handle(ex, false);
            }

        }
        public double Percent
        {
            get { return _percent; }
            set
            {
                _percent = value;
                this.NotifyPropertyChanged(nameof(Percent));
            }
        }

        #endregion // Properties
    }
}
