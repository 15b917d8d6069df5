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
            String retVal;
            retVal = TimeUtil.GetSocialTime((string)value);
            
            return retVal;

        }

        public Object ConvertBack(Object value, Type targetType, Object parameter,
                System.Globalization.CultureInfo culture)
        {
            return value;
        }
    }
}
