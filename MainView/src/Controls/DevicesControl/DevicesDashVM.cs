/*
 * Handles add and remove commands for processing engines through CoreStatic. Adding creates an
 * engine with a freshly generated id and selects it, and removing targets whichever engine is
 * currently selected. Exceptions from either command are logged and not rethrown.
 */
using Lib.Command;
using Lib.IdGenerator;
using Lib.SystemComponentModel;
using Logger;
using System;
using System.Windows.Input;

namespace MainView.Controls.DevicesControl
{
    public class DevicesDashVM : InotifyBase
    {
        public DevicesVM DevicesViewModel { get; set; }
        public DevicesDashVM()
        {
            AddNewCommand = new RelayCommand(AddNew);
            RemoveCommand = new RelayCommand(Remove);
        }
        public ICommand AddNewCommand { get; set; }
        public void AddNew(object parameters)
        {
            try
            {
                var engine = Core.CoreInterface.CoreStatic.CreateEngine(IdGenerator.GenerateId(), false);

                // When CreateEngine yields null, the current selection is left as it was.
                if (engine != null)
                {
                    Core.CoreInterface.CoreStatic.SelectEngine(engine.DeviceId);
                }
            }
            catch (Exception ex)
            {
                Logging.Log(ex, null, null);
            }
        }

        public ICommand RemoveCommand { get; set; }
        public void Remove(object parameters)
        {
            try
            {
                var engine = Core.CoreInterface.CoreStatic.SelectedEngine;

                // With no selected engine, or one lacking a DeviceId, nothing is removed.
                if (engine != null && engine.DeviceId != null)
                {
                    Core.CoreInterface.CoreStatic.RemoveEngine(engine.DeviceId);
                }    
            }
            catch (Exception ex)
            {
                Logging.Log(ex, null, null);
            }
        }
    }
}
