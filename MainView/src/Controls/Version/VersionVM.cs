using Lib.SystemComponentModel;
using System;
using System.Reflection;

namespace MainView.Controls.Version
{
    public class VersionVM : InotifyBase
    {
        #region Properties

        private string _versionText;

        #endregion
        public VersionVM()
        {
            // Shows the executing assembly's version in the form Major.Minor.Build.Revision.
            System.Version version = Assembly.GetExecutingAssembly().GetName().Version;
            VersionText = $"{version}";
        }
        public string VersionText
        {
            get => _versionText;
            set
            {
                _versionText = value;
                NotifyPropertyChanged();
            }
        }
    }
}
