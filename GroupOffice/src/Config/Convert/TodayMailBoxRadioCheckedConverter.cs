/*
 * Links a group of radio buttons to one value. A button is checked when the bound value equals its
 * ConverterParameter. Checking a button writes that parameter back to the source. Unchecking
 * returns Binding.DoNothing, so the source keeps the value set by the newly checked button.
 */
using System;
using System.Windows.Data;

namespace GroupOffice.Config.Convert
{
    public class TodayMailBoxRadioCheckedConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value.Equals(parameter);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {

            if (!value.Equals(true))
            {
                return Binding.DoNothing;
            }

            return parameter;
        }
    }
}
