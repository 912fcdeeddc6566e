/*
 * Loads the contents of About.txt from the application's base directory into a bindable Text
 * property once, when the view model is constructed. Load and Save do nothing, so the text is
 * never reloaded or written back.
 */
using Core.CoreInterface.Structures;
using MainView.Controls.SettingsControl.MainSettings;
using System.IO;

namespace MainView.Controls.SettingsControl.About
{
    public class AboutVM : InotifyBase, ISettingsVM
    {
        public bool IsVisible { get; set; }

        private string _text;
        public AboutVM ()
        {
            LoadText();
        }
        public void Load(int profileIndex)
        {
            
        }

        private void LoadText()
        {
            string path = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "About.txt");
            // If the file is missing, Text stays null and no error is raised.
            if (File.Exists(path))
            {
                Text = File.ReadAllText(path);
            }
        }

        public void Save()
        {
           
        }



        public string Text
        {
            get { return _text; }
            set { _text = value;NotifyPropertyChanged("Text"); }
        }
    }
}
