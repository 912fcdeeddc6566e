/*
 * Shows the message of any exception reported through the error handler, and hides it again when
 * OK is pressed. A reported exception is handed to the UI job processor, whose job then sets the
 * text and visibility on the dispatcher thread and raises MessageActiveEvent with true; OkPressed
 * clears the text, hides the message and raises the event with false. MessageActiveEvent is
 * static, so one listener hears every instance, and a newer exception simply replaces the text of
 * one still shown.
 */
using Core.CoreInterface;
using Exceptions;
using Lib.Command;
using Lib.Processors;
using Lib.SystemComponentModel;
using Logger;
using MainView.Helper;
using System;
using System.Windows;
using System.Windows.Input;

namespace MainView.Controls.MessageControl
{
    public class MessageVM : InotifyBase
    {
        #region Private Members
        private Visibility _msgVisibility;
        private string _msgText;
        #endregion // Private Members

        #region Events 
        /// <summary>
        /// Static, so listeners hear every instance; true means a message became visible, false
        /// means it was dismissed.
        /// </summary>
        public static event EventHandler<bool> MessageActiveEvent;
        #endregion // Events 

        #region Constructor
        /// <summary>
        /// Starts hidden, and subscribes to the error handler for the lifetime of the instance.
        /// </summary>
        public MessageVM()
        {
            MsgVisibility = Visibility.Collapsed;
            OkPressedCommand = new RelayCommand(OkPressed);

            ErrorHandler.ExceptionRaisedEvent += OnExceptionRaised;
        }
        #endregion // Constructor

        #region Private Methods 
        /// <summary>
        /// Queues the exception as a job rather than handling it on the raising thread, so the
        /// caller is not held up by the UI update.
        /// </summary>
        private void OnExceptionRaised(object sender, Exception e)
        {
            JobItem<Exception> jobItem = new JobItem<Exception>(HandleOnThread, e);
            UIStatic.Processor.AddJob(jobItem, false);
        }

        /// <summary>
        /// Does its work through the dispatcher because the bound text and visibility belong to the
        /// UI; always returns true to the job processor.
        /// </summary>
        private bool HandleOnThread(Exception e)
        {
            DispatcherService.Invoke(() =>
            {
                MsgText = e.Message;
                MsgVisibility = Visibility.Visible;
                if (MessageActiveEvent != null)
                {
                    MessageActiveEvent.Invoke(this, true);
                }
            });
            return true;
        }
        #endregion // Private Methods

        #region Properties
        public Visibility MsgVisibility
        {
            get { return _msgVisibility; }
            set
            {
                _msgVisibility = value;
                NotifyPropertyChanged(nameof(MsgVisibility));
            }
        }
        #endregion // Properties

        #region Commands 
        /// <summary>
        /// oK Button of MainWIndow
        /// </summary>
        public ICommand OkPressedCommand { get; set; }
        /// <summary>
        /// Clears the text as well as hiding it, so a later exception never briefly shows an old
        /// message.
        /// </summary>
        public void OkPressed(object parameters)
        {
            try
            {
                MsgText = string.Empty;
                MsgVisibility = Visibility.Collapsed;
                if (MessageActiveEvent != null)
                {
                    MessageActiveEvent.Invoke(this, false);
                }
            }
            catch (Exception ex)
            {
                Logging.Log(ex);
            }
        }
        #endregion // Commands

        public string MsgText
        {
            get { return _msgText; }
            set
            {
                _msgText = value;
                NotifyPropertyChanged(nameof(MsgText));
            }
        }
    }
}
