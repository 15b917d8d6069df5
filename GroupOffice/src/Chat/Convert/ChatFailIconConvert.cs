/*
 * Decides whether the failure icon beside an outgoing chat message is shown. value[1] is matched
 * by exact runtime type against the three outgoing message models. When its SendState is Fail or
 * Cancel the icon is Visible; any other state or type, or an exception, ends in Collapsed.
 */
namespace GroupOffice.Chat.Convert
{
  using GroupOffice.Chat.Model;
  using GroupOffice.Chat.Worker;
  using GroupOffice.Util;
  using System;
  using System.Globalization;
  using System.Windows;
  using System.Windows.Data;

  class ChatFailIconConvert : IMultiValueConverter
  {
    public object Convert(object[] value, Type targetType, object parameter, CultureInfo culture)
    {
      try
      {
        // GetType equality is an exact match, so a subclass of these types is not recognised and
        // the icon stays Collapsed.
        if (value[1].GetType() == typeof(RightTextSpeech))
        {
          var ts = (RightTextSpeech)value[1];
          if (ts.SendState == SendMessageStatus.Fail
            || ts.SendState == SendMessageStatus.Cancel)
          {
            return Visibility.Visible;
          }
        }
        else if (value[1].GetType() == typeof(RightFileSpeech))
        {
          var ts = (RightFileSpeech)value[1];
          if (ts.SendState == SendMessageStatus.Fail
            || ts.SendState == SendMessageStatus.Cancel)
          {
            return Visibility.Visible;
          }
        }
        else if (value[1].GetType() == typeof(RightEmoticonSpeech))
        {
          var ts = (RightEmoticonSpeech)value[1];
          if (ts.SendState == SendMessageStatus.Fail
            || ts.SendState == SendMessageStatus.Cancel)
          {
            return Visibility.Visible;
          }
        }
      }
      catch (Exception e)
      {
        // After logging, control falls through to Collapsed, so a failing binding hides the icon.
        Logger.writeError(new String[] { "ChatFailIconConvert Exception " + e.Message });
      }
      return Visibility.Collapsed;
    }

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
    {
      throw new NotImplementedException();
    }
  }
}
