using System.Windows;
using UIControls.Sliders;

namespace UIControls.Controls
{
    /// <summary>
    /// Settings editor for an object size in percent (0 - 100): a RangeSliderH2 whose Selected is the setting's Value.
    /// The fields are declared here because the settings panel looks them up on this type.
    /// </summary>
    public class ObjectSizeSlider : RangeSliderH2
    {
        /// <summary>
        /// This is the same registered property as the base. new only makes the field visible when
        /// the lookup is done on this type.
        /// </summary>
        public static readonly new DependencyProperty LabelProperty = RangeSliderH2.LabelProperty;

        /// <summary>
        /// This is an alias, so reading or writing ValueProperty acts on the base's Selected.
        /// </summary>
        public static readonly DependencyProperty ValueProperty = RangeSliderH2.SelectedProperty;

        public ObjectSizeSlider()
        {
            MinWidth = 150;
        }
    }
}
