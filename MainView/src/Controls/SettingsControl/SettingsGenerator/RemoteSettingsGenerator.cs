/*
 * Builds a list of bound WPF controls from setting definitions, one control per definition whose
 * type is Range, Resolution, IntRangeFixed or Navigation. Property paths stored in each definition
 * are bound against the supplied view model. The controls read their limits and options from it
 * and write the chosen value back to it.
 */
using Connection.Controls.Extensions;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

using UIControls.Sliders;


namespace MainView.Controls.SettingsControl.SettingsGenerator
{
    public class RemoteSettingsGenerator
    {
        /// <summary>
        /// Generates FrameworkElements for each SettingsDeffinition. Use this FrameworkElements to populate UI
        /// </summary>
        public static List<FrameworkElement> LoadFrameworks(object vm, List<SettingsDeffinition> deffinitions)
        {
            // Output order follows definition order. Definitions of any other setting type are
            // skipped, and an empty definition list gives an empty result.
            List<FrameworkElement> frameworkElements = new List<FrameworkElement>();
            foreach (SettingsDeffinition deffinition in deffinitions)
            {
                if (deffinition.SettingType == eSettingsTypes.Range)
                {
                    RangeSliderH2 rangeSlider = new RangeSliderH2() { Label = deffinition.Name };
                    // For Range, the minimum and maximum come from the view model one-way. The
                    // selected value is two-way, so moving the slider updates the view model.
                    Tools.FrameworkBinding.CreateBinding(vm, deffinition.MinPath, rangeSlider, RangeSliderH2.MinProperty, BindingMode.OneWay);
                    Tools.FrameworkBinding.CreateBinding(vm, deffinition.MaxPath, rangeSlider, RangeSliderH2.MaxProperty, BindingMode.OneWay);
                    Tools.FrameworkBinding.CreateBinding(vm, deffinition.ValuePath, rangeSlider, RangeSliderH2.SelectedProperty, BindingMode.TwoWay);

                    frameworkElements.Add(rangeSlider);
                }
                else if (deffinition.SettingType == eSettingsTypes.Resolution)
                {
                    Connection.Controls.ResolutionSelection.ResolutionSelectionControl resolutionSelection = new Connection.Controls.ResolutionSelection.ResolutionSelectionControl()
                    { Label = deffinition.Name };
                    // The available resolutions are read one-way from the options path. The chosen
                    // resolution is written back through the two-way value binding.
                    Tools.FrameworkBinding.CreateBinding(vm, deffinition.OptionsPath, resolutionSelection, Connection.Controls.ResolutionSelection.ResolutionSelectionControl.ResolutionsProperty, BindingMode.OneWay);
                    Tools.FrameworkBinding.CreateBinding(vm, deffinition.ValuePath, resolutionSelection, Connection.Controls.ResolutionSelection.ResolutionSelectionControl.SelectedProperty, BindingMode.TwoWay);

                    frameworkElements.Add(resolutionSelection);
                }
                else if (deffinition.SettingType == eSettingsTypes.IntRangeFixed)
                {
                    RangeSliderH2 rangeSlider = new RangeSliderH2() { Label = deffinition.Name };
                    // Differs from Range only in that Min and Max are copied once from the
                    // definition instead of bound, so later view model changes do not move the
                    // limits.
                    rangeSlider.Min = deffinition.Min;
                    rangeSlider.Max = deffinition.Max;
                    Tools.FrameworkBinding.CreateBinding(vm, deffinition.ValuePath, rangeSlider, RangeSliderH2.SelectedProperty, BindingMode.TwoWay);

                    frameworkElements.Add(rangeSlider);
                }
                else if(deffinition.SettingType == eSettingsTypes.Navigation)
                {
                    UIControls.Navigation.NavigationControl navigationControl = new UIControls.Navigation.NavigationControl();
                    // Uses the two-argument CreateBinding overload with the whole view model, and
                    // no label is set.
                    Tools.FrameworkBinding.CreateBinding(vm, navigationControl);

                    frameworkElements.Add(navigationControl);
                }
            }
            return frameworkElements;
        }

        /// <summary>
        /// Holds no instance state; LoadFrameworks is static and needs no instance.
        /// </summary>
        public RemoteSettingsGenerator() 
        { 
        }

    }
}
