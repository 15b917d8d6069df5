/*
 * Works out the read-confirmation count shown beside a chat message, and dims the message text
 * while an outgoing message is still being sent. value[1] carries the message model and value[2]
 * the TextBlock whose opacity changes. Outgoing (Right*) messages show no count until their send
 * state is Success or SemiSuccess. Incoming (Left*) messages show no count in single chats. Any
 * exception is logged and gives an empty string.
 */
namespace GroupOffice.Chat.Convert
{
  using GroupOffice.Chat.Model;
  using GroupOffice.Chat.Worker;
  using GroupOffice.Util;
  using System;
  using System.Globalization;
  using System.Windows.Controls;
  using System.Windows.Data;

  class ChatConfirmMConvert : IMultiValueConverter
  {
    public object Convert(object[] value, Type targetType, object parameter, CultureInfo culture)
    {
      // Stays 0 when value[1] matches none of the listed types, so such messages fall through to
      // the empty result.
      int ConfirmCount = 0;

      try
      {
        if (value[1].GetType() == typeof(RightTextSpeech)
          || value[1].GetType() == typeof(RightFileSpeech)
          || value[1].GetType() == typeof(RightEmoticonSpeech)
        )
        {
          RightTextSpeech ts = value[1] as RightTextSpeech;
          ConfirmCount = ts.chatConfirm;

          var _messageTextBlock = value[2] as TextBlock;
          // Opacity drops to 0.5 while uploading or sending. It goes back to 1 once the state
          // reaches success, so the same TextBlock brightens again when the binding is
          // re-evaluated.
          if (ts.SendState == SendMessageStatus.Uploading
            || ts.SendState == SendMessageStatus.Sending
          )
          {
            _messageTextBlock.Opacity = 0.5;
            return "";
          }
          else if (ts.SendState == SendMessageStatus.Fail
            || ts.SendState == SendMessageStatus.Cancel)
          {
            return "";
          }
          else if (ts.SendState == SendMessageStatus.Success
            || ts.SendState == SendMessageStatus.SemiSuccess)
          {
            _messageTextBlock.Opacity = 1;
          }
        }
        else if (value[1].GetType() == typeof(LeftTextSpeech)
          || value[1].GetType() == typeof(LeftFileSpeech)
          || value[1].GetType() == typeof(LeftEmoticonSpeech)
        )
        {
          LeftTextSpeech ts = value[1] as LeftTextSpeech;
          if (ts.chatType == GroupOffice.Define.ChatType.single)
          {
            return "";
          }
          else
          {
            ConfirmCount = ts.chatConfirm;
          }
        }

        // A count of 0 shows as nothing rather than "0"; for example, chatConfirm 3 gives "3".
        if (ConfirmCount == 0)
          return "";
        else
          return ConfirmCount.ToString();
      }
      catch (Exception e)
      {
        Logger.writeError(new String[] { "ChatConfirmMConvert Exception " + e.Message });
      }
      return "";
    }

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
    {
      throw new NotImplementedException();
    }
  }
}
