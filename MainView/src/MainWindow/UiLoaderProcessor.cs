/*
 * Handles queued InitControlItem requests. Each item's control name picks one setup call on the
 * main window view model, or engine preparation, made through DispatcherService.Invoke. A ShutDown
 * request goes to the view model after that call instead. Items of any other type are ignored.
 */
using System.Windows;
using Lib.Buffers;
using Lib.Processes;
using System.Windows.Threading;
using MainView.Helper;
using Core.CoreInterface;

namespace MainView.MainWindow
{
    
    public class UiLoaderProcessor : ProcessingBaseExt
    {
        public UiLoaderProcessor(ItemBuffer inputBuffer) : base(inputBuffer, true)
        {
            _name = "MAIN VIEW PROCESSOR";
        }

        /// <summary>
        /// Every if tests the same single ControlName, so at most one setup call runs per item. A
        /// name not listed, ShutDown included, leaves the dispatcher call doing nothing.
        /// </summary>
        protected override void ProcessItem(Item item)
        {
            if (item is InitControlItem)
            {
                InitControlItem initItem = item as InitControlItem;
                DispatcherService.Invoke(() =>
                {
                    if (initItem.ControlName == eControlName.Menu)
                    {
                        initItem.MainVM.InitMenuView();
                    }
                    if (initItem.ControlName == eControlName.BackMenu)
                    {
                        initItem.MainVM.InitBackPanelView();
                    }
                    if (initItem.ControlName == eControlName.LogPanel)
                    {
                        initItem.MainVM.InitRightDashboard();
                    }
                    if (initItem.ControlName == eControlName.Devices)
                    {
                        initItem.MainVM.InitDevicesControl();
                    }
                    if (initItem.ControlName == eControlName.CentralPanel)
                    {
                        initItem.MainVM.InitCentralPanel();
                    }
                    if (initItem.ControlName == eControlName.AnalysisPanel)
                    {
                        initItem.MainVM.InitAnalysisPanel();
                    }
                    if (initItem.ControlName == eControlName.HistoryPanel)
                    {
                        initItem.MainVM.InitHistoryView();
                    }
                    if (initItem.ControlName == eControlName.LivePanel)
                    {
                        initItem.MainVM.InitLiveView();
                    }
                    if (initItem.ControlName == eControlName.LoadEngines)
                    {
                        // Engine preparation runs inside the same dispatcher call as the view
                        // setups, unlike ShutDown.
                        CoreStatic.PrepareEngines();
                    }
                    if (initItem.ControlName == eControlName.PolyInfoPanel)
                    {
                        initItem.MainVM.InitPolyInfoPanel();
                    }
                });
                // ShutDown runs on the thread that called ProcessItem, outside the dispatcher
                // call, after a dispatcher call in which no branch matched.
                if (initItem.ControlName == eControlName.ShutDown)
                {
                    initItem.MainVM.ShutDown();
                }
            }
        }

        /// <summary>
        /// Sets the view's DataContext to model and returns that same view, so the assignment can
        /// be used inline.
        /// </summary>
        private FrameworkElement ConnectViewModel(FrameworkElement view, object model)
        {
            view.DataContext = model;
            return view;
        }
    }
}
