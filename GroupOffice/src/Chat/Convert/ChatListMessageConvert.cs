/*
 * Turns a message into a one-line preview for the chat list. Leading whitespace is removed, and if
 * the text spans several lines only the first line is kept, with " ..." added.
 */
namespace GroupOffice.Chat.Convert
{
  using GroupOffice.Util;
  using System;
  using System.Globalization;
  using System.Linq;
  using System.Windows.Data;

  class ChatListMessageConvert : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      string res = "";
      try
      {
        res = value.ToString().TrimStart();

        var list = res.Split('\n').ToList();
        if (list.ToList().Count() > 1)
        {
          res = (res.Split('\n').ToList()[0]);
          res = res.Replace('\n', ' ');
          // TrimEnd also drops a trailing '\r' from CRLF text; for example, "  hi\r\nthere"
          // becomes "hi ...".
          res = res.TrimEnd();
          res += " ...";
        }
      }
      catch (Exception e)
      {
        // A null value throws at ToString, is logged here, and the result is an empty string.
        Logger.writeError(new String[] { "ChatListMessageConvert Exception " + e.Message + ", value=" + value });
      }
      return res;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      return value;
    }
  }
}
