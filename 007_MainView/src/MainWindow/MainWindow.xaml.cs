using Lib.Evviren.Analysis.Sub_objects;
using Lib.ViewModel.BaseClasses;
using Lib.ViewModel.Implementation;
using Lib.ViewModel.Interfaces;
using Logger;
using Lib.Connections.Interfaces;
using Lib.MainInterface;
using MainView.Control3D;
using MainView.Control3D.Childs;
using MainView.Controls.AnalysisControl;
using MainView.Controls.BackCover;
using MainView.Controls.Display;
using MainView.Controls.GenericControls;
using MainView.Controls.History;
using MainView.Controls.History.Subs;
using MainView.Controls.LoadSchreen;
using MainView.Controls.Log;
using MainView.Controls.Logo;
using MainView.Controls.Menu;
using MainView.Controls.MenuControl;
using MainView.Controls.VideoDisplay;
using System.Windows;
using System.Windows.Media.Media3D;
using System.Windows.Threading;
using Lib.Configuration;
using Lib.Evviren.General;
using Lib.Evviren.Policies;
using MainView.Control3D.Structures;
using MainView.Controls.Integrations;

namespace MainView.MainWindow
{
    public enum eControlName
    {
        Devices, CentralPanel, LogPanel, AnalysisPanel, HistoryPanel, LivePanel, Menu, BackMenu, LoadEngines, VersionPanel, UptimePanel, PolyInfoPanel, ShutDown
    }
}
