/*
 * One-way value converter that turns a double into a bool that is true only when the value is
 * strictly below Cutoff. With Cutoff 500, an input of 499.5 gives true and 500 gives false.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace MainView.Controls.VideoDisplay
{
    public class CutoffConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (double)value < Cutoff;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        public double Cutoff { get; set; }
    }
}
