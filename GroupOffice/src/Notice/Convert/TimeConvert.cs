/*
 * WPF converter that shows a bound time string as TimeUtil.GetSocialTime text; ConvertBack returns
 * the value unchanged. A bound value that is not a string makes the cast throw.
 */
using GroupOffice.Util;
using System;
using System.Windows.Data;
using GroupOffice.Common;

namespace GroupOffice.Notice.Convert
{
    class TimeConvert : IValueConverter
    {
        public Object Convert(Object value, Type targetType, Object parameter,
                System.Globalization.CultureInfo culture)
        {
            return TimeUtil.GetSocialTime((string)value);

        }

        public Object ConvertBack(Object value, Type targetType, Object parameter,
                System.Globalization.CultureInfo culture)
        {
            return value;
        }
    }
}
