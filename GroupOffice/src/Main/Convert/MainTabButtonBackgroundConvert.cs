/*
 * Ignores its input and returns the fixed colour string "#B5C6FF" as a main tab button background;
 * converting back returns the value unchanged.
 */
using System;
using System.Windows.Data;

namespace GroupOffice.Main.Convert
{
    class MainTabButtonBackgroundConvert:IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return "#B5C6FF";
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value;
        }
    }
}
