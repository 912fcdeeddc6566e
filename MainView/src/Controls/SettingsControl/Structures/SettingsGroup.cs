/*
 * Bundles one settings page: its view, its view model and its icon. When a view is given, the
 * constructor binds it to the view model. It then loads the icon by key from the Theme assembly's
 * Icons.xaml resource dictionary. Name and EnumType are left for the caller to set.
 */
using MainView.Controls.SettingsControl.MainSettings;
using System;
using System.Windows;
using System.Windows.Shapes;

namespace MainView.Controls.SettingsControl.Structures
{
    public class SettingsGroup
    {
        public SettingsGroup(FrameworkElement view, ISettingsVM vm,string iconName)
        {
            if (view != null)
            {
                view.DataContext = vm;
                View = view;
            }
            ViewModel = vm;
            ResourceDictionary res = (ResourceDictionary)Application.LoadComponent(new Uri("/Theme;component/Icons.xaml", UriKind.Relative));
            Icon = (System.Windows.Shapes.Path)res[iconName];
        }
        public string Name { get; set; }
        public eSettingGroup EnumType { get; set; }
        public FrameworkElement View { get; set; }
        public ISettingsVM ViewModel { get; set; }
        public Path Icon { get; set; }
    }
}
