/*
 * WPF value converter that passes the bound value's text to TimeUtil.GetSocialTime and returns the
 * result. A null value throws when ToString is called.
 */
using GroupOffice.Util;
using System;
using System.Globalization;
using System.Windows.Data;

namespace GroupOffice.SaveChat.Convert
{
    class SaveChatTimeConvert : IValueConverter
    {
        public object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            return TimeUtil.GetSocialTime(value.ToString());
        }

        /// <summary>
        /// Returns the input unchanged, so no reverse conversion takes place.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
