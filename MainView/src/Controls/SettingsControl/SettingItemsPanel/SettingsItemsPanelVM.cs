/*
 * Turns setting items into WPF editor controls and keeps them in two observable lists, one for
 * vertically stacked controls and one for horizontal sliders. AddItem picks a control type from
 * the item's DbKey. CreateBinding then wires the item's Name, Value and Comment properties to that
 * control's Label, Value and Comment dependency properties, which GetDep finds by reflection.
 * Callers empty both lists with Clear before adding a fresh set of items.
 */
using Lib.SettingsTools;
using Lib.SystemComponentModel;
using System;
using System.Collections.ObjectModel;
using System.Reflection;
using System.Windows;
using Tools;
using UIControls.Button;
using UIControls.Controls;
using UIControls.Selection;
using UIControls.Sliders;

namespace MainView.Controls.SettingsControl.SettingItemsPanel
{
    public class SettingsItemsPanelVM : InotifyBase
    {
        /// <summary>
        /// Collects the controls passed with isVertical false. In AddItem these are the
        /// ObjectSizeSlider and the RangeSliderVSC instances.
        /// </summary>
        public ObservableCollection<FrameworkElement> FrameworksH { get; set; } = new ObservableCollection<FrameworkElement>();
        /// <summary>
        /// Collects every other control AddItem creates: text and password fields, switches, folder
        /// pickers, integer selectors and the reset button.
        /// </summary>
        public ObservableCollection<FrameworkElement> FrameworksV { get; set; } = new ObservableCollection<FrameworkElement>();

        /// <summary>
        /// Keys are checked in order, and the first match creates one control and returns; an item
        /// whose key matches no check adds nothing. For example, an item keyed MapRadius gets a
        /// RangeSliderVSC(0.0, 1.0, false) in FrameworksH. An item keyed Owner gets a
        /// SettingsFieldString(false) in FrameworksV.
        /// </summary>
        public void AddItem(ISettingItem settingsItem)
        {
            // Items with a null or empty Name are skipped whatever their key, so no control is
            // created for them.
            if (settingsItem.Name != string.Empty && settingsItem.Name != null)
            {
                if (settingsItem.DbKey == DbTools.Keys.ModelsDir)
                {
                    CreateBinding(new OpenFolderDialog() , settingsItem, true);
                    return;
                }
                if (settingsItem.DbKey == DbTools.Keys.Owner)
                {
                    CreateBinding(new SettingsFieldString(false), settingsItem, true);
                    return;
                }
                if (settingsItem.DbKey == DbTools.Keys.DetectionMaximumSize)
                {
                    CreateBinding(new ObjectSizeSlider(), settingsItem, false);
                    return;
                }
                
                if (settingsItem.DbKey == DbTools.Keys.DetectionFilteringSensitivity)
                {
                    CreateBinding(new RangeSliderVSC(10, 2, true), settingsItem, false);
                    return;
                }
                if (settingsItem.DbKey == DbTools.Keys.DeviceName)
                {
                    CreateBinding(new SettingsFieldString(true), settingsItem, true);
                    return;
                }
                if (settingsItem.DbKey == DbTools.Keys.EnableTrailing)
                {
                    CreateBinding(new SwitchControl(), settingsItem, true);
                    return;
                }
                if (settingsItem.DbKey == DbTools.Keys.TrailsColoring)
                {
                    CreateBinding(new SwitchControl(), settingsItem, true);
                    return;
                }
                if (settingsItem.DbKey == DbTools.Keys.FilterNoise)
                {
                    CreateBinding(new SwitchControl(), settingsItem, true);
                    return;
                }
                if (settingsItem.DbKey == DbTools.Keys.Description)
                {
                    CreateBinding(new SettingsFieldString(true), settingsItem, true);
                    return;
                }
                if (settingsItem.DbKey == DbTools.Keys.ReactedRTSPPort)
                {
                    CreateBinding(new SettingsFieldString(false), settingsItem, true);
                    return;
                }
                if (settingsItem.DbKey == DbTools.Keys.ReactedPassword)
                {
                    CreateBinding(new PasswordFieldString(false), settingsItem, true);
                    return;
                }
                if (settingsItem.DbKey == DbTools.Keys.ReactedIPAddress)
                {
                    CreateBinding(new SettingsFieldString(false), settingsItem, true);
                    return;
                }
                if (settingsItem.DbKey == DbTools.Keys.ReactedType)
                {
                    CreateBinding(new SettingsFieldString(false), settingsItem, true);
                    return;
                }
                if (settingsItem.DbKey == DbTools.Keys.ReactedName)
                {
                    CreateBinding(new SettingsFieldString(false), settingsItem, true);
                    return;
                }
                if (settingsItem.DbKey == DbTools.Keys.ReactedLogin)
                {
                    CreateBinding(new SettingsFieldString(false), settingsItem, true);
                    return;
                }
                if (settingsItem.DbKey == DbTools.Keys.NeuralEnhancement)
                {
                    CreateBinding(new SwitchControl(), settingsItem, true);
                    return;
                }
                if (settingsItem.DbKey == DbTools.Keys.EnableCallibration)
                {
                    CreateBinding(new SwitchControl(), settingsItem, true);
                    return;
                }
                if (settingsItem.DbKey == DbTools.Keys.MapRadius)
                {
                    CreateBinding(new RangeSliderVSC(0.0, 1.0, false), settingsItem, false);
                    return;
                }
                if (settingsItem.DbKey == DbTools.Keys.MinimumDetections)
                {
                    CreateBinding(new RangeSliderVSC(0.0, 1.0, false), settingsItem, false);
                    return;
                }
                if (settingsItem.DbKey == DbTools.Keys.ResetZoomButton)
                {
                    CreateBinding(new TagResetButton(), settingsItem, true);
                    return;
                }
                if (settingsItem.DbKey == DbTools.Keys.TrailsJumpingDistance)
                {
                    CreateBinding(new IntSelector(2), settingsItem, true);
                    return;
                }
                if (settingsItem.DbKey == DbTools.Keys.Id)
                {
                    // The Id field is displayed but disabled, so the user cannot edit it from the
                    // panel even though its Value binding is two-way.
                    CreateBinding(new SettingsFieldString(false) { IsEnabled = false }, settingsItem, true);
                    return;
                }
                // These connection keys share one plain string field in the vertical list.
                // Grouping them in one condition behaves the same as separate checks.
                if (settingsItem.DbKey == DbTools.Keys.UserName || settingsItem.DbKey == DbTools.Keys.Ip || settingsItem.DbKey == DbTools.Keys.RtspPort
                    || settingsItem.DbKey == DbTools.Keys.OnvifPort || settingsItem.DbKey == DbTools.Keys.MacAddress)
                {
                    CreateBinding(new SettingsFieldString(false), settingsItem, true);
                    return;
                }
                if (settingsItem.DbKey == DbTools.Keys.Passw)
                {
                    CreateBinding(new PasswordFieldString(false), settingsItem, true);
                    return;
                }
                if (settingsItem.DbKey == DbTools.Keys.HistoryDbPath)
                {
                    CreateBinding(new OpenFolderDialog(), settingsItem, true);
                    return;
                }
                // These five keys share a SwitchControl in the vertical list.
                if (settingsItem.DbKey == DbTools.Keys.IsAutostart || settingsItem.DbKey == DbTools.Keys.IsSaveActive || settingsItem.DbKey == DbTools.Keys.IsFaceDetectionActive
                    || settingsItem.DbKey == DbTools.Keys.IsTaggingEnabled || settingsItem.DbKey == DbTools.Keys.IsScanPastData)
                {
                    CreateBinding(new SwitchControl(), settingsItem, true);
                    return;
                }
                // These three keys share a RangeSliderVSC built with 0.0 and 100.0, placed in the
                // horizontal list.
                if (settingsItem.DbKey == DbTools.Keys.DetectionTresholdPerc || settingsItem.DbKey == DbTools.Keys.DetectionDifferencePerc
                    || settingsItem.DbKey == DbTools.Keys.MinTagConfidence)
                {
                    CreateBinding(new RangeSliderVSC(0.0, 100.0, false), settingsItem, false);
                    return;
                }
                if (settingsItem.DbKey == DbTools.Keys.UsedCpuThreads)
                {
                    CreateBinding(new IntSelector(1), settingsItem, true);
                    return;
                }
            }
        }

        /// <summary>
        /// The vm argument is the setting item itself, so the paths Name, Value and Comment resolve
        /// on it. Name and Comment flow only from item to control. Value is two-way, so edits in
        /// the control write back to the item. The lookups rely on each control type exposing
        /// public fields named LabelProperty, ValueProperty and CommentProperty.
        /// </summary>
        private void CreateBinding(FrameworkElement control, object vm, bool isVertical)
        {
            FrameworkBinding.CreateBinding(vm, "Name", control, GetDep(control.GetType(), "LabelProperty"), System.Windows.Data.BindingMode.OneWay);
            FrameworkBinding.CreateBinding(vm, "Value", control, GetDep(control.GetType(), "ValueProperty"), System.Windows.Data.BindingMode.TwoWay);
            FrameworkBinding.CreateBinding(vm, "Comment", control, GetDep(control.GetType(), "CommentProperty"), System.Windows.Data.BindingMode.OneWay);

            // The flag only decides which list receives the control; the bindings are identical
            // either way.
            if (isVertical)
            {
                FrameworksV.Add(control);
            }
            else
            {
                FrameworksH.Add(control);
            }
        }

        /// <summary>
        /// Scans the public fields of the control type for one with exactly the given name and
        /// returns its value as a DependencyProperty. Returns null when no field has that name or
        /// its value is not a DependencyProperty.
        /// </summary>
        private System.Windows.DependencyProperty GetDep(System.Type type, string propName)
        {
            DependencyProperty prop = null;
            FieldInfo[] fields = type.GetFields();
            foreach (FieldInfo field in fields)
            {
                if (field.Name == propName)
                {
                    // For a static field, which is how dependency properties are declared,
                    // FieldInfo.GetValue ignores the instance argument, so passing this panel view
                    // model works.
                    prop = field.GetValue(this) as DependencyProperty;
                }
            }
            return prop;
        }

        /// <summary>
        /// Empties both lists so the next round of AddItem calls starts from an empty panel.
        /// </summary>
        internal void Clear()
        {
            FrameworksH.Clear();
            FrameworksV.Clear();
        }

    }
}
