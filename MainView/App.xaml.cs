using System.Windows;

namespace MainView
{
    public partial class App : Application
    {
    }
}
