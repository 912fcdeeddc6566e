/*
 * Builds and wires the main window's panels: each Init method creates a view model, binds it as
 * DataContext of a new view and places that view into a presenter held by ContentPanels or by the
 * menu. The view-initialized command queues named init items, each carrying this view model, onto
 * a UiLoaderProcessor, and the close command queues a shutdown item the same way. Events from the
 * core, menu, central panel, message box and 3D control then toggle the loading animation, the
 * blur, BtOrientation and the neural trainer panel, reaching the UI thread through
 * DispatcherService where they do.
 */
using MainView.Controls.FrameHostControl;
using MainView.Controls.MenuControl;
using MainView.Control3D;
using MainView.Control3D.Childs;
using Logger;
using MainView.Controls.Version;
using MainView.Extensions;
using MainView.Helper;
using MainView.MainWindow.Panels;
using MainView.SplahsScreen;
using Core.CoreInterface;
using Core.Processes;
using Lib.Buffers;
using Lib.Command;
using Lib.Processors;
using Lib.SystemComponentModel;
using System;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Effects;
using MainView.Controls.DevicesControl;
using MainView.Controls.AnalysisControl;
using MainView.Controls.CentralPanel;
using MainView.Controls.History;
using MainView.Controls.Live;
using MainView.Controls.MessageControl;
using MainView.Controls.BackMenu;
using MainView.Controls.Uptime;
using MainView.Controls.PolyInfoDisplay;
using MainView.Controls.RightDashboard;
using MainView.Controls.NeuralControl;
using MainView.Controls.Display;

namespace MainView.MainWindow
{
    public class MainWindowViewModel: InotifyBase
    {
        /// <summary>
        /// Loader worker, created and started in the constructor, that receives every
        /// InitControlItem this class queues.
        /// </summary>
        private UiLoaderProcessor _uiLoaderProcessor;
        /// <summary>
        /// Bound menu grid width; it starts at 600 and then follows the central panel's
        /// GridWidthChangedEvent.
        /// </summary>
        private double _menuGridWidth;
        /// <summary>
        /// Effect on the main grid: a blur while a message is active, null otherwise.
        /// </summary>
        private System.Windows.Media.Effects.Effect _gridEffect;
        /// <summary>
        /// Backing value for BtOrientation, set by menu selection, by the live panel hiding and by
        /// full-screen changes.
        /// </summary>
        private Orientation _btOrientation;

        #region Public Properties

        /// <summary>
        /// Assigned only in InitMenuView; OnEnginesReadyEvent, OnSetFullScreen and
        /// InitBackPanelView read it, so the menu must be initialized before they run.
        /// </summary>
        public MenuViewModel MenuViewModel { get; set; }
        public Control3DViewModel Ctrl3DViewModel { get; set; }
        public DevicesVM DevicesViewModel { get; set; }
        /// <summary>
        /// Assigned in InitCentralPanel; the load-started and engines-ready handlers, ShutDown and
        /// InitPolyInfoPanel all dereference it.
        /// </summary>
        public CentralPanelVM CentralPanelViewModel { get; set; }
        public AnalysisBackgroundVM AnalysisBackgroundViewModel { get; set; }
        public VersionVM VersionViewModel { get; set; }
        public HistoryVM HistoryViewModel { get; set; }
        /// <summary>
        /// Assigned in InitLiveView and read by OnMenuSelectChanged when Live is selected.
        /// </summary>
        internal LiveVM LiveViewModel { get; set; }
        public ContentPanels ContentPanels { get; set; }
        public FrameHostVM FrameHostVM { get; set; }
        public MessageVM MessageVM { get; set; }
        /// <summary>
        /// Assigned in InitAnalysisPanel and used by ShowNeuralTrainer.
        /// </summary>
        public NeuralTrainerVM NeuralTrainerViewModel { get; set; }
        #endregion

        #region Ctor

        //EN: Constructor
        //PT: Construtor
        public MainWindowViewModel()
        {
            MenuGridWidth = 600;
            // The static core events are subscribed before any panel exists, and their handlers
            // touch CentralPanelViewModel and MenuViewModel; the LoadEngines item is queued last
            // in ViewIsInitializedCommand, after all panel items.
            CoreStatic.EnginesAreReadyEvent += OnEnginesReadyEvent;
            CoreStatic.StartLoadEnginesEvent += OnLoadStartedEvent;
            ContentPanels = new ContentPanels();
            ViewIsInitialized = new RelayCommand(ViewIsInitializedCommand);
            ViewClosing = new RelayCommand(ViewClosingCommand);
            StopEngines = new RelayCommand(StopEnginesCommand);
            CloseWindowCommand = new RelayCommand(CloseWindow);
            MouseMoveCommand = new RelayCommand(MouseMove);
            // Created here rather than in an Init method because the menu, history and live view
            // models take it in their constructors.
            Ctrl3DViewModel = new Control3DViewModel();
            Ctrl3DViewModel.SetFullScreenEvent += OnSetFullScreen;

            FrameHostVM = new FrameHostVM();
            MessageVM = new MessageVM();
            MessageVM.MessageActiveEvent += OnMessageActive;

            // The processor starts at once, so items queued later by ViewIsInitializedCommand or
            // CloseWindow need no further setup.
            var buffer = new ItemBuffer(20, "Main view buffer");
            _uiLoaderProcessor = new UiLoaderProcessor(buffer);
            _uiLoaderProcessor.Start();
        }

        /// <summary>
        /// While a message is shown, the main grid gets a Gaussian blur of radius 35; when it
        /// closes, the effect is cleared.
        /// </summary>
        private void OnMessageActive(object sender, bool isActive)
        {
            
            if (isActive)
            {
                this.GridEffect= new BlurEffect
                {
                    KernelType = KernelType.Gaussian,
                    Radius = 35f
                };
                return;
            }
            this.GridEffect = null;

        }

        private void OnLoadStartedEvent(object sender, EnginesReadyArgs e)
        {
            // DispatcherService runs this directly or through the dispatcher, depending on the
            // thread that raised the event.
            DispatcherService.Invoke(()=> { CentralPanelViewModel.IsPlayAnimation = true; });
        }

        private void OnEnginesReadyEvent(object sender, EnginesReadyArgs e)
        {
            
            DispatcherService.Invoke(()=>
            {
                // Stops the loading animation and reveals the menu, which ContentPanels keeps
                // hidden from construction until engines are ready.
                CentralPanelViewModel.IsPlayAnimation = false;
                this.MenuViewModel.Panels.MenuCP.Visibility = Visibility.Visible;
            });

        }

        private void OnHideLivePanel(object sender, bool e)
        {
            // True gives Vertical, false gives Horizontal.
            BtOrientation=e?Orientation.Vertical:Orientation.Horizontal;
        }

        private void OnMenuSelectChanged(object sender, MenuChangedArgs e)
        {
            
            // History and Information always force Horizontal; Live gives Vertical unless its
            // settings are visible, and then, like any other selection, leaves the orientation
            // unchanged.
            if (e.SelectedOption == MenuSelections.History || e.SelectedOption == MenuSelections.Information)
            {
                BtOrientation = Orientation.Horizontal;
                return;
            }

            if (e.SelectedOption == MenuSelections.Live)
            {
                if (LiveViewModel.SettingsVisibility == Visibility.Visible)return;
                BtOrientation = Orientation.Vertical;
            }
        }

        private void OnSetFullScreen(object sender, bool e)
        {
            // Full-screen changes act only in History: entering full screen gives Vertical and
            // shows the trainer, leaving gives Horizontal and hides it.
            if (MenuViewModel.SelectedOption == MenuSelections.History)
            {
                BtOrientation = e ? Orientation.Vertical : Orientation.Horizontal;
                DispatcherService.Invoke(() => ShowNeuralTrainer(e));
            }
        }

        /// <summary>
        /// The trainer panel shows for the detection that History shows full screen.
        /// </summary>
        private void ShowNeuralTrainer(bool isFullScreen)
        {
            // Only an ImageDisplayViewModel DataContext can supply history; a missing framework or
            // any other DataContext yields null and collapses the panel.
            var display = Ctrl3DViewModel.Framework?.DataContext as ImageDisplayViewModel;
            // Leaving full screen forces null without asking the display for history data.
            var historyData = isFullScreen ? display?.GetHistoryData() : null;
            if (historyData != null)
            {
                NeuralTrainerViewModel.SelectedHistoryData = historyData;
                NeuralTrainerViewModel.MainImage = display.ImageSource;
            }
            NeuralTrainerViewModel.CtlVisibility = historyData != null ? Visibility.Visible : Visibility.Collapsed;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Sets the DataContext and returns the same view, so creating and binding fit in one
        /// expression.
        /// </summary>
        private FrameworkElement ConnectViewModel(FrameworkElement view, InotifyBase model)
        {
            view.DataContext = model;
            return view;
        }

        /// <summary>
        /// Needs MenuViewModel, so it must run after InitMenuView; the back view starts collapsed.
        /// </summary>
        public void InitBackPanelView()
        {
            this.ContentPanels.BackViewCP.Content = ConnectViewModel(new BackMenuView(), MenuViewModel);
            this.ContentPanels.BackViewCP.Visibility = Visibility.Collapsed;
        }

        public void InitMenuView()
        {
            MenuViewModel = new MenuViewModel(Ctrl3DViewModel);
            this.ContentPanels.MenuCP.Content = ConnectViewModel(new MenuView(), MenuViewModel);
            // The menu shares this ContentPanels instance, which is how OnEnginesReadyEvent later
            // reaches MenuCP through MenuViewModel.Panels.
            MenuViewModel.Panels = ContentPanels;
            MenuViewModel.MenuChangedEvent += OnMenuSelectChanged;

        }

        public void InitHistoryView()
        {
            // Needs DevicesViewModel and MenuViewModel, so the Devices and Menu inits must come
            // first; the view is stored on the menu, not in a ContentPanels presenter.
            HistoryViewModel = new HistoryVM(DevicesViewModel,Ctrl3DViewModel);
            MenuViewModel.HistoryView = ConnectViewModel(new HistoryView(), HistoryViewModel);
        }

        public void InitLiveView()
        {
            LiveViewModel = new LiveVM(DevicesViewModel,Ctrl3DViewModel,FrameHostVM);
            // The live view is created Hidden, and its hide-panel event drives BtOrientation.
            MenuViewModel.LiveView = ConnectViewModel(new LiveView(Visibility.Hidden), LiveViewModel);
            LiveViewModel.HidePanelEvent += OnHideLivePanel;
        }

        public void InitDevicesControl()
        {
            // The dashboard view model is given the same DevicesVM that backs the device manager
            // view, so both views share one device model.
            var devicesDashVM = new DevicesDashVM();
            DevicesViewModel = new DevicesVM();
            var devView=ConnectViewModel(new DevicesView(), DevicesViewModel);
            this.ContentPanels.DeviceManagerCP.Content = devView;
            devicesDashVM.DevicesViewModel = DevicesViewModel;
            
            this.ContentPanels.DevicesViewCP.Content = 
                ConnectViewModel(new DevicesDashView(), devicesDashVM);
        }

        public void InitCentralPanel()
        {
            // Depends on DevicesViewModel; the width event feeds MenuGridWidth and the content
            // event switches analysis and menu settings visibility.
            CentralPanelViewModel = new CentralPanelVM(DevicesViewModel);
            this.ContentPanels.MiddleViewCP.Content = ConnectViewModel(new CentralPanelControl(), CentralPanelViewModel);

            CentralPanelViewModel.GridWidthChangedEvent += OnGridWidthChanged;
            CentralPanelViewModel.ContentChangedEvent += OnSettingsContentChanged;

        }

        public void InitRightDashboard()
        {
            // The right dashboard view model is kept in no field; only the view's DataContext
            // refers to it.
            var rightDash = new RightDashboard();
            var viewModel = new RightDashboardVM();
            this.ContentPanels.RightDashCP.Content=
                ConnectViewModel(rightDash,viewModel);
        }

        public void InitAnalysisPanel()
        {
            AnalysisBackgroundViewModel = new AnalysisBackgroundVM();
            this.ContentPanels.AnalysisViewCP.Content = ConnectViewModel(new AnalysisBackgroundView(), AnalysisBackgroundViewModel);
            // Created here, so this init must precede any full-screen History event that reaches
            // ShowNeuralTrainer.
            NeuralTrainerViewModel = new NeuralTrainerVM();
            this.ContentPanels.NeuralViewCP.Content = ConnectViewModel(new NeuralTrainerView(), NeuralTrainerViewModel);
        }

        public void InitPolyInfoPanel()
        {
            // Reuses the uptime view model owned by the central panel's performance model, so
            // InitCentralPanel must run first; the version and uptime views are then composed into
            // one PolyInfo view.
            var upTime=ConnectViewModel(new UpTimeView(), CentralPanelViewModel.PerformanceVM.UptimeVM);
            VersionViewModel = new VersionVM();
            var viewModel = new PolyInfoVM(ConnectViewModel(new VersionView(),VersionViewModel),
                upTime); 
            this.ContentPanels.PolyInfoCP.Content =
                ConnectViewModel(new PolyInfoView(),viewModel);
        }

        private void OnSettingsContentChanged(object sender, ContentChangedArgs e)
        {
            // Opening settings hides the analysis background and informs the menu; closing shows
            // the background again.
            this.AnalysisBackgroundViewModel.ControlVisibility =
                e.IsSettingsOpen
                    ? Visibility.Hidden
                    : Visibility.Visible;
            MenuViewModel.SettingVisibilityChanged(e.IsSettingsOpen);

        }

        private void OnGridWidthChanged(object sender, GridSizeEventArgs e)
        {
            MenuGridWidth = e.Width;
        }

        public ICommand ViewIsInitialized { get; set; }
        public void ViewIsInitializedCommand(object parameters)
        {
            try
            {
                // The queue order matches the Init dependencies: Menu and Devices before Live,
                // History and Central; Central before PolyInfo; LoadEngines last.
                _uiLoaderProcessor.AddItem(new InitControlItem(eControlName.LogPanel, this));
                _uiLoaderProcessor.AddItem(new InitControlItem(eControlName.Menu, this));
                _uiLoaderProcessor.AddItem(new InitControlItem(eControlName.Devices, this));
                _uiLoaderProcessor.AddItem(new InitControlItem(eControlName.LivePanel, this));
                _uiLoaderProcessor.AddItem(new InitControlItem(eControlName.HistoryPanel, this));
                _uiLoaderProcessor.AddItem(new InitControlItem(eControlName.CentralPanel, this));
                _uiLoaderProcessor.AddItem(new InitControlItem(eControlName.AnalysisPanel, this));
                _uiLoaderProcessor.AddItem(new InitControlItem(eControlName.BackMenu, this));
                _uiLoaderProcessor.AddItem(new InitControlItem(eControlName.VersionPanel, this));
                _uiLoaderProcessor.AddItem(new InitControlItem(eControlName.UptimePanel, this));
                _uiLoaderProcessor.AddItem(new InitControlItem(eControlName.PolyInfoPanel, this));
                _uiLoaderProcessor.AddItem(new InitControlItem(eControlName.LoadEngines, this));
            }
            catch(Exception ex)
            {
                Logging.Log(ex);
            }
        }

        public void ShutDown()
        {
            // The engine list is taken before teardown, so the later loop unloads the engines
            // present when shutdown began.
            var engines = CoreStatic.GetAllEngines();
            try
            {
                // First stage: hides the title buttons, 3D view and frame host, restarts the
                // central animation and empties the right, back and analysis presenters.
                DispatcherService.Invoke(() =>
                {

                    this.ContentPanels.TitleButtonVisibility = Visibility.Collapsed;
                    this.CentralPanelViewModel.IsPlayAnimation = true;
                    this.FrameHostVM.Visibility = Visibility.Hidden;
                    this.Ctrl3DViewModel.Visibility = Visibility.Hidden;
                    this.ContentPanels.MiddleViewCP.Visibility=Visibility.Visible;
                    this.ContentPanels.RightViewCP.Content = null;
                    this.ContentPanels.BackViewCP.Content = null;
                    this.ContentPanels.AnalysisViewCP.Content = null;
                    this.ContentPanels.LogoVisibility=Visibility.Collapsed;

                });
                // One-second pauses space the stages: chrome first, then the menu, the right
                // dashboard, the engines, and the info panels with a splash.
                System.Threading.Thread.Sleep(1000);
                DispatcherService.Invoke(()=> 
                {
                    this.ContentPanels.MenuCP.Content = null;
                });
                System.Threading.Thread.Sleep(1000);
                DispatcherService.Invoke(() =>
                {
                    this.ContentPanels.RightDashCP.Content = null;
                });
                System.Threading.Thread.Sleep(1000);
                // All engines are stopped through the core first, then each one's live feed is
                // stopped and unloaded by device id on the UI thread.
                StopEnginesCommand(null);
                foreach (var engine in engines)
                {
                    DispatcherService.Invoke(() =>
                    {
                        engine.Live.Stop();
                        CoreStatic.UnloadEngine(engine.DeviceId);
                    });
                }
                System.Threading.Thread.Sleep(1000);
                DispatcherService.Invoke(()=>
                {
                    this.ContentPanels.PolyInfoCP.Content = null;
                    this.ContentPanels.DevicesViewCP.Content = null;
                    // The middle presenter shows a splash for three seconds before the application
                    // exits.
                    this.ContentPanels.MiddleViewCP.Content=new Splash2();
                });
                System.Threading.Thread.Sleep(3000);
                DispatcherService.Invoke(() =>
                {
                    System.Windows.Application.Current.Shutdown();
                });
            }
            catch(Exception ex)
            {
                // A failure at any stage is logged and skips the remaining stages, including the
                // application shutdown.
                Logging.Log(ex);
            }
        }

        #region MouseMove
        public ICommand MouseMoveCommand { get; set; }
        public void MouseMove(object parameters)
        {
            try
            {
                // Dragging starts only while the left button is held; DragMove returns once the
                // button is released.
                if (System.Windows.Input.MouseButtonState.Pressed == System.Windows.Input.Mouse.LeftButton)
                {
                    DispatcherService.Invoke(()=> 
                    {
                        Application.Current.MainWindow.DragMove();
                    });
                }
            }
            catch (Exception ex)
            {
                Logging.Log(ex);
            }
        }
        #endregion

        #region CloseWindow
        public ICommand CloseWindowCommand { get; set; }
        public void CloseWindow(object parameters)
        {
            try
            {
                // Closing is queued as a ShutDown item on the loader processor instead of being
                // run on the calling thread.
                _uiLoaderProcessor.AddItem(new InitControlItem(eControlName.ShutDown, this));
            }
            catch (Exception ex)
            {
                Logging.Log(ex);
            }
        }
        #endregion

        #region ViewClosing
        public ICommand ViewClosing { get; set; }
        public void ViewClosingCommand(object parameters)
        {
            try
            {
                // Only releases threads and logs; the engines and panels are left to ShutDown.
                ThreadManager.ReleaseAll();
                Logging.Log("Software shutdown initiated");

            }
            catch (Exception ex)
            {
                Logging.Log(ex);
            }
        }
        #endregion

        #region StopEngines
        public ICommand StopEngines { get; set; }
        public void StopEnginesCommand(object parameters)
        {
            // ShutDown also calls this, with a null parameter, before unloading engines.
            CoreStatic.StopEngines();
        }
        #endregion

        #endregion

        /// <summary>
        /// Like the other setters here, it notifies on every assignment, even when the value is
        /// unchanged.
        /// </summary>
        public double MenuGridWidth
        {
            get => _menuGridWidth;
            set
            {
                _menuGridWidth = value;
                NotifyPropertyChanged();
            }
        }

        public System.Windows.Media.Effects.Effect GridEffect
        {
            get => _gridEffect;
            set
            {
                _gridEffect = value;
                NotifyPropertyChanged();
            }
        }

        public Orientation BtOrientation
        {
            get => _btOrientation;
            set
            {
                _btOrientation = value;
                NotifyPropertyChanged();
            }
        }
    }
}
