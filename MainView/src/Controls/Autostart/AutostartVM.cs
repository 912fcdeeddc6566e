/*
 * Shows and sets whether the running executable starts at user logon, using a value named after
 * the application domain in the current user's Run registry key. The constructor opens that key
 * for writing and captures the name and executable path, then Init reads the existing value. The
 * IsAutostart setter writes or deletes the registry value on every assignment.
 */
using Lib.SystemComponentModel;
using Exceptions;
using Microsoft.Win32;
using System;
using System.Diagnostics;

namespace MainView.Controls.Autostart
{
    public class AutostartVM : InotifyBase
    {
        RegistryKey _rk;
        private string _appName;
        private string _path;
        private bool _isAutostart;

        public AutostartVM() 
        {
            try
            {
                _rk = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run", true);
                _appName = AppDomain.CurrentDomain.FriendlyName;
                _path = Process.GetCurrentProcess().MainModule.FileName;
            }
            catch (Exception ex)
            { 
                ErrorHandler.Handle(ex, false); 
            }

            Init();
        }

        public bool IsAutostart
        {
            get { return _isAutostart; }
            set 
            { 
                _isAutostart = value;
                OnCheckedChanged(value);
                NotifyPropertyChanged(nameof(IsAutostart));
            }
        }
        private void Init()
        {
            try
            {
                //if value == null then it does not exist, else it is installed
                object value = _rk.GetValue(_appName);

                // Going through the setter rewrites an existing entry with the current path; if
                // opening the key failed, the null _rk throws here and the catch below handles it.
                IsAutostart = value != null;
            }
            catch (Exception ex)
            {
                ErrorHandler.Handle(ex, false);
            }
        }

        private void OnCheckedChanged(bool value)
        {
            if (value)
            {
                _rk.SetValue(_appName, _path);
            }
            else
            {
                // With false, deleting a value that is absent raises no error.
                _rk.DeleteValue(_appName, false);
            }
        }
    }
}
