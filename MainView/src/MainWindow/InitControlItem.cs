/*
 * Carries one request to set up a named control, with the main window view model that performs it,
 * through an item buffer to the loader processor.
 */
using System;
using Lib.Buffers;

namespace MainView.MainWindow
{
    public class InitControlItem : Item, IDisposable
    {
        public InitControlItem(eControlName controlName, MainWindowViewModel mainViewModel)
        {
            ControlName = controlName;
            MainVM = mainViewModel;
        }

        public eControlName ControlName { get; set; }
        public MainWindowViewModel MainVM { get; set; }
        public bool BlockDispose { get; set; }
        public DateTime CaptureDateTime { get; set; }

        public void Dispose()
        {
        }
    }
}
