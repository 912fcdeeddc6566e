/*
 * Holds the main window's content presenters and two visibility flags as bindable properties,
 * raising change notification whenever one is replaced. Each presenter is created with its field,
 * so callers can set Content or Visibility without null checks; MainWindowViewModel fills them as
 * panels initialize and empties them during shutdown. The menu presenter starts hidden and is
 * revealed when engines report ready.
 */
using Lib.SystemComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace MainView.MainWindow.Panels
{
    public class ContentPanels : InotifyBase
    {

        #region Private Fields
        /// <summary>
        /// Callers mostly change Content and Visibility on these existing instances; that raises no
        /// notification from this class, which notifies only when a whole presenter is replaced.
        /// </summary>
        private ContentPresenter _menuCP = new ContentPresenter();
        private ContentPresenter _deviceManagerCP = new ContentPresenter();
        private ContentPresenter _rightViewCP = new ContentPresenter();
        private ContentPresenter _backViewCP = new ContentPresenter();
        private ContentPresenter _rightDashCP = new ContentPresenter();
        /// <summary>
        /// Holds the central panel and, during shutdown, a splash screen.
        /// </summary>
        private ContentPresenter _middleViewCP = new ContentPresenter();
        private ContentPresenter _devicesViewCP = new ContentPresenter();
        private ContentPresenter _analysisViewCP = new ContentPresenter();
        private ContentPresenter _neuralViewCP = new ContentPresenter();
        /// <summary>
        /// Exposed like the other presenters, but MainWindowViewModel never uses it.
        /// </summary>
        private ContentPresenter _contentCtrl = new ContentPresenter();
        private ContentPresenter _polyInfoCP = new ContentPresenter();
        /// <summary>
        /// Both flags default to Visible, the first Visibility value, until shutdown collapses
        /// them.
        /// </summary>
        private Visibility _logoVisibility;
        private Visibility _titleButtonVisibility;
        #endregion

        public ContentPanels()
        {
            // Hidden rather than Collapsed, so the menu keeps its layout space while engines load.
            MenuCP.Visibility = Visibility.Hidden;
        }

        public ContentPresenter MenuCP
        {
            get => _menuCP;
            // Replacing the presenter notifies bindings, but MainWindowViewModel changes Content
            // and Visibility on the existing one instead.
            set
            {
                _menuCP = value;
                NotifyPropertyChanged();
            }
        }

        public ContentPresenter DeviceManagerCP
        {
            get => _deviceManagerCP;
            set
            {
                _deviceManagerCP = value;
                NotifyPropertyChanged();
            }
        }

        public ContentPresenter RightViewCP
        {
            get => _rightViewCP;
            set
            {
                _rightViewCP = value;
                NotifyPropertyChanged();
            }
        }


        /// <summary>
        /// Its Content is set by InitBackPanelView and cleared in the first shutdown stage.
        /// </summary>
        public ContentPresenter BackViewCP
        {
            get=>_backViewCP;
            set
            {
                _backViewCP= value;
                NotifyPropertyChanged();
            }
        }
        /// <summary>
        /// Cleared on its own shutdown stage, after the menu and before the engines stop.
        /// </summary>
        public ContentPresenter RightDashCP
        {
            get => _rightDashCP;
            set
            {
                _rightDashCP = value;
                NotifyPropertyChanged();

            }
        }
        public ContentPresenter MiddleViewCP
        {
            get => _middleViewCP;
            set
            {
                _middleViewCP = value;
                NotifyPropertyChanged();
            }
        }
        /// <summary>
        /// Cleared together with PolyInfoCP in the last content stage of shutdown.
        /// </summary>
        public ContentPresenter DevicesViewCP
        {
            get => _devicesViewCP;
            set
            {
                _devicesViewCP = value;
                NotifyPropertyChanged();
            }
        }
        public ContentPresenter AnalysisViewCP
        {
            get => _analysisViewCP;
            set
            {
                _analysisViewCP = value;
                NotifyPropertyChanged();
            }
        }
        public ContentPresenter NeuralViewCP
        {
            get => _neuralViewCP;
            set
            {
                _neuralViewCP = value;
                NotifyPropertyChanged();
            }
        }
        public ContentPresenter ContentCtrl
        {
            get { return _contentCtrl; }
            set
            {
                _contentCtrl = value;
                NotifyPropertyChanged();
            }
        }
        public ContentPresenter PolyInfoCP
        {
            get => _polyInfoCP;
            set
            {
                _polyInfoCP = value;
                NotifyPropertyChanged();
            }
        }

        public Visibility LogoVisibility
        {
            get => _logoVisibility;
            set
            {
                _logoVisibility = value;
                // Raised on every set with the property name given explicitly; ShutDown collapses
                // the logo through this setter.
                NotifyPropertyChanged(nameof(LogoVisibility));
            }
        }
        public Visibility TitleButtonVisibility
        {
            get => _titleButtonVisibility;
            set
            {
                _titleButtonVisibility = value;
                // ShutDown collapses the title buttons here before any presenter is emptied.
                NotifyPropertyChanged(nameof(TitleButtonVisibility));
            }
        }
    }
}
