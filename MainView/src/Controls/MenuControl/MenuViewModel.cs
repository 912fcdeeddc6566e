/*
 * Switches the main window between the main menu, the History view and the Live view by setting
 * the visibility and content of the shared content panels, then raising MenuChangedEvent with the
 * chosen option. The three commands are built in the constructor, and each one ends in the same
 * kind of panel state whichever view was shown before. Panels, HistoryView and LiveView are
 * assigned from outside and must be set before any command or full-screen change runs; otherwise
 * the access throws and the exception is only logged. The view model also follows full-screen
 * changes of the 3D control, and releases that control when leaving History.
 */
using Core.CoreInterface;
using Lib.SystemComponentModel;
using Logger;
using MainView.Control3D;
using MainView.MainWindow.Panels;
using System;
using System.Windows;
using System.Windows.Input;

namespace MainView.Controls.MenuControl
{
    /// <summary>
    /// Passed to MenuChangedEvent listeners to say which menu option was chosen.
    /// </summary>
    public class MenuChangedArgs : EventArgs
    {
        public MenuSelections SelectedOption { get; set; }
    }

    public class MenuViewModel : InotifyBase
    {
        #region Private Members
        /// <summary>
        /// The 3D view model supplied by the owner; its full-screen event is watched, and it is
        /// disposed when Back leaves the History view.
        /// </summary>
        private Control3DViewModel _ctrl3DViewModel;
        #endregion // Private Members

        #region Public Members
        /// <summary>
        /// The window's content presenters and logo visibility, all of which the commands rewrite
        /// together.
        /// </summary>
        public ContentPanels Panels { get; set; }
        public FrameworkElement HistoryView { get; set; }
        public FrameworkElement LiveView { get; set; }
        #endregion // Public Members

        #region Event
        public event EventHandler<MenuChangedArgs> MenuChangedEvent;
        #endregion // Event

        #region Properties
        public MenuSelections SelectedOption { get; private set; }
        #endregion // Properties

        #region Constructor
        /// <summary>
        /// Subscribes to the 3D control's full-screen changes before wiring the commands, so
        /// full-screen toggles made while History is shown are tracked from the start.
        /// </summary>
        public MenuViewModel(Control3DViewModel ctrl3DViewModel)
        {
            _ctrl3DViewModel = ctrl3DViewModel;
            _ctrl3DViewModel.FullScreenChangedEvent += OnFullScreenChanged;
            HistoryClickedCommand = new Lib.Command.RelayCommand(HistoryClicked);
            LiveClickedCommand = new Lib.Command.RelayCommand(LiveClicked);
            BackClickedCommand = new Lib.Command.RelayCommand(BackClicked);
        }
        #endregion // Constructor

        #region Event Handling
        /// <summary>
        /// Only reacts while History is visible: in full screen it hides the right view and the
        /// Back button so the 3D content has the window, and when full screen ends both are shown
        /// again. While the main menu or Live is shown, nothing is changed.
        /// </summary>
        private void OnFullScreenChanged(object sender, FullScreenChangedEventArgs e)
        {
            try
            {
                if (this.HistoryView.Visibility == Visibility.Visible)
                {
                    if (e.IsFullScreen)
                    {
                        Panels.RightViewCP.Visibility = Visibility.Hidden;
                        Panels.BackViewCP.Visibility = Visibility.Hidden;
                    }

                    if (!e.IsFullScreen)
                    {
                        Panels.RightViewCP.Visibility = Visibility.Visible;
                        Panels.BackViewCP.Visibility = Visibility.Visible;
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.Log(ex);
            }
        }
        #endregion // Event Handling

        #region Commands
        /// <summary>
        /// History Button of MainWIndow
        /// </summary>
        public ICommand HistoryClickedCommand { get; set; }
        /// <summary>
        /// Puts HistoryView into the right panel and hides the menu, middle, devices, dashboard,
        /// analysis and info panels and the logo, leaving only the Back button visible beside it.
        /// LiveView is collapsed first so that only one of the two views is ever visible.
        /// </summary>
        public void HistoryClicked(object parameters)
        {
            try
            {
                this.LiveView.Visibility = Visibility.Collapsed;
                this.HistoryView.Visibility = Visibility.Visible;
                Panels.RightViewCP.Content = HistoryView;
                Panels.MiddleViewCP.Visibility = Visibility.Collapsed;
                Panels.DevicesViewCP.Visibility = Visibility.Collapsed;
                Panels.MenuCP.Visibility = Visibility.Collapsed;
                Panels.BackViewCP.Visibility = Visibility.Visible;
                Panels.RightDashCP.Visibility = Visibility.Collapsed;
                Panels.LogoVisibility = Visibility.Hidden;
                Panels.AnalysisViewCP.Visibility = Visibility.Collapsed;
                Panels.PolyInfoCP.Visibility = Visibility.Collapsed;
                SelectedOption = MenuSelections.History;
                // Invoke is called without a null check, so when nothing is subscribed it throws
                // and the catch below logs the exception; by then the panels and SelectedOption
                // have already been updated.
                MenuChangedEvent.Invoke(this, new MenuChangedArgs { SelectedOption = MenuSelections.History });
            }
            catch (Exception ex)
            {
                Logger.Logging.Log(ex);
            }
        }

        /// <summary>
        /// Live Button of MainWindow
        /// </summary>
        public ICommand LiveClickedCommand { get; set; }
        /// <summary>
        /// Mirrors HistoryClicked with LiveView in the right panel: same panels hidden, same Back
        /// button shown, but SelectedOption and the event report Live.
        /// </summary>
        public void LiveClicked(object parameters)
        {
            try
            {
                this.HistoryView.Visibility = Visibility.Collapsed;
                this.LiveView.Visibility = Visibility.Visible;
                Panels.RightViewCP.Content = LiveView;
                Panels.MiddleViewCP.Visibility = Visibility.Collapsed;
                Panels.DevicesViewCP.Visibility = Visibility.Collapsed;
                Panels.MenuCP.Visibility = Visibility.Collapsed;
                Panels.BackViewCP.Visibility = Visibility.Visible;
                Panels.RightDashCP.Visibility = Visibility.Collapsed;
                Panels.LogoVisibility = Visibility.Hidden;
                Panels.AnalysisViewCP.Visibility = Visibility.Collapsed;
                Panels.PolyInfoCP.Visibility = Visibility.Collapsed;
                SelectedOption = MenuSelections.Live;
                MenuChangedEvent.Invoke(this, new MenuChangedArgs { SelectedOption = MenuSelections.Live });
            }
            catch (Exception ex)
            {
                Logger.Logging.Log(ex);
            }
        }

        /// <summary>
        /// Back Button of MainWindow
        /// </summary>
        public ICommand BackClickedCommand { get; set; }
        /// <summary>
        /// Restores the main menu layout: both views collapsed, the right panel emptied, the Back
        /// button hidden and the menu, middle, devices, dashboard, analysis and info panels and the
        /// logo shown again.
        /// </summary>
        public void BackClicked(object parameters)
        {
            try
            {
                // The 3D view model is disposed only when leaving History, which is checked before
                // HistoryView is collapsed below; leaving Live does not touch it.
                if (this.HistoryView.Visibility == Visibility.Visible)
                {
                    _ctrl3DViewModel.Dispose();
                }

                this.LiveView.Visibility = Visibility.Collapsed;
                this.HistoryView.Visibility = Visibility.Collapsed;
                Panels.MiddleViewCP.Visibility = Visibility.Visible;
                Panels.DevicesViewCP.Visibility = Visibility.Visible;
                Panels.MenuCP.Visibility = Visibility.Visible;
                Panels.BackViewCP.Visibility = Visibility.Hidden;
                Panels.RightViewCP.Content = null;
                Panels.RightDashCP.Visibility = Visibility.Visible;
                Panels.LogoVisibility = Visibility.Visible;
                Panels.AnalysisViewCP.Visibility = Visibility.Visible;
                Panels.PolyInfoCP.Visibility = Visibility.Visible;
                SelectedOption = MenuSelections.Main;
                MenuChangedEvent.Invoke(this, new MenuChangedArgs { SelectedOption = MenuSelections.Back });
            }
            catch (Exception ex)
            {
                Logger.Logging.Log(ex);
            }
        }

        /// <summary>
        /// Toggles only the dashboard, menu and info panels while the settings page is open or
        /// closed, leaving the right view and Back button as they are. It has no try block, so a
        /// null Panels throws to the caller.
        /// </summary>
        internal void SettingVisibilityChanged(bool isSettingsOpen)
        {
            if (isSettingsOpen)
            {
                Panels.RightDashCP.Visibility = Visibility.Collapsed;
                Panels.MenuCP.Visibility = Visibility.Collapsed;
                Panels.PolyInfoCP.Visibility = Visibility.Collapsed;
            }

            else
            {
                Panels.RightDashCP.Visibility = Visibility.Visible;
                Panels.MenuCP.Visibility = Visibility.Visible;
                Panels.PolyInfoCP.Visibility = Visibility.Visible;
            }
        }
        #endregion // Commands
    }
}
