/*
 * Binds an integer-backed mode to a true/false control. Convert returns true when the bound value
 * equals the parameter read as an integer, so value 2 with parameter "2" gives true. ConvertBack
 * turns true into the enum of the target type for that parameter; false returns Binding.DoNothing,
 * so the source keeps its mode. LiveMode pairs a mode with its display name.
 */
using MainView.Controls.FrameHostControl;
using MainView.Controls.Live.ViewModes;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace MainView.Controls.Live.Structures
{
    public class ModeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            Int32 targetMode = System.Convert.ToInt32(parameter);
            if ((Int32)value == targetMode)
                return true;
            else
            {
                return false;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if ((bool)value)
                return Enum.ToObject(targetType, System.Convert.ToInt32(parameter));
            return Binding.DoNothing;
        }
    }

    class LiveMode
    {
        public eLiveMode Mode { get; set; }
        public string ModeName { get; set; }
    }
}
