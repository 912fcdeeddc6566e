/*
 * Fills the software settings page with either the selected engine's movement settings or the
 * global neural tagging settings, depending on SelectedIdx. It listens for engine selection
 * changes and for tab changes. On each one it clears the shared SettingsItemsPanelVM and refills
 * it with the setting items of the chosen group.
 */
using Core.CoreInterface;
using Core.Processes;
using Lib.Command;
using Lib.SettingsTools;
using Lib.SystemComponentModel;
using MainView.Controls.SettingsControl.MainSettings;
using MainView.Controls.SettingsControl.SettingItemsPanel;
using System.Collections.ObjectModel;

namespace MainView.Controls.SettingsControl.SoftwareSettings
{
    internal class SoftwareSettingsVM : InotifyBase, ISettingsVM
    {
        private ProcessingEngine _selectedEngine = null;
        private int _selectedIdx = 0;

        public SettingsItemsPanelVM SettingsItemsPanelVM { get; set; }
        /// <summary>
        /// Option order matches SelectedIdx: index 0 is Movement, and any other index loads the
        /// neural tagging settings.
        /// </summary>
        public ObservableCollection<string> DetectionOptions { get; set; }
        public bool IsVisible { get; set; }

        public SoftwareSettingsVM() 
        {
            SettingsItemsPanelVM = new SettingsItemsPanelVM();
            // Until this event first fires, _selectedEngine is null and LoadMovement adds nothing.
            CoreStatic.SelectedEngineChangedEvent += OnEngineSelected;

            DetectionOptions = new ObservableCollection<string>();
            DetectionOptions.Add("Movement");
            DetectionOptions.Add("Neural tagging");
        }

        private void OnEngineSelected(object sender, SelectedProcessingEngEventArgs e)
        {
            // Movement settings come from whichever engine was selected most recently. The panel
            // is rebuilt immediately for the current tab.
            _selectedEngine = e.SelectedProcessingEngine;
            Load(0);
        }

        public void Load(int profileIdx)
        {
            SettingsItemsPanelVM.Clear();

            // The tab index decides the source. 0 loads the selected engine's Save group, and any
            // other value loads the global software Tag group.
            if (SelectedIdx == 0)
            {
                LoadMovement();
            }
            else
            {
                LoadNeural();
            }
            
            System.GC.Collect();
        }

        public void LoadMovement()
        {
            if (_selectedEngine != null)
            {
                var settingsItems = _selectedEngine.Settings.GetProperties(eSettingsGroups.Save);
                foreach (var item in settingsItems)
                {
                    SettingsItemsPanelVM.AddItem(item);
                }
            }
        }

        public void LoadNeural()
        {
            if (CoreStatic.SoftwareSettings != null)
            {
                var settingsItems = CoreStatic.SoftwareSettings.GetProperties(eSettingsGroups.Tag);
                foreach (var item in settingsItems)
                {
                    SettingsItemsPanelVM.AddItem(item);
                }
            }
        }

        public void Save()
        {
            
        }

        public int SelectedIdx
        {
            get { return _selectedIdx; }
            set 
            { 
                // Reloads only when the index actually changes, so re-selecting the same tab does
                // not rebuild the panel. The reload runs before the change notification is raised.
                if (_selectedIdx != value)
                {
                    _selectedIdx = value;
                    OnIdxSelected(value);
                    NotifyPropertyChanged("SelectedIdx"); 
                }
            }
        }

        private void OnIdxSelected(int value)
        {
            Load(0);
        }


    }
}
