/*
 * Builds the visual for an emoticon message. It loads a Grid template from a XAML file under the
 * application path, finds the element named "_image" and points it at the emoticon's image file.
 * Each call reads the file again, so every message gets its own Grid instance. Failures are logged
 * and give null.
 */
namespace GroupOffice.Chat.Convert
{
  using GroupOffice.Chat.Model;
  using GroupOffice.Util;
  using System;
  using System.IO;
  using System.Windows.Controls;
  using System.Windows.Data;
  using System.Windows.Markup;
  using System.Windows.Media.Imaging;

  class MessageEmoticonConvert : IMultiValueConverter
  {
    public object Convert(object[] value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      try
      {
        // This is an exact type test, so any other value[0] goes to the LeftEmoticonSpeech branch.
        if (value[0].GetType() == typeof(RightEmoticonSpeech))
        {
          var rs = value[0] as RightEmoticonSpeech;

          string path = FileUtil.GetApplicationPath() + @"/Chat/UIContent/emoticon_image.xaml";
          FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read);
          Grid g = XamlReader.Load(fs) as Grid;
          // XamlReader.Load has finished reading the stream when it returns, so closing it here
          // does not affect the Grid already built.
          fs.Close();
          var image = (Image)g.FindName("_image");

          // emoticonFilePath must be an absolute URI or path; a relative one makes the Uri
          // constructor throw, and the converter then returns null.
          var uri = new Uri(rs.emoticonFilePath);
          image.Source = new BitmapImage(uri);

          return g;
        }
        else
        {
          var rs = value[0] as LeftEmoticonSpeech;

          string path = FileUtil.GetApplicationPath() + @"/Chat/UIContent/emoticon_image.xaml";
          FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read);
          Grid g = XamlReader.Load(fs) as Grid;
          fs.Close();
          var image = (Image)g.FindName("_image");

          var uri = new Uri(rs.emoticonFilePath);
          image.Source = new BitmapImage(uri);

          return g;
        }
      }
      catch (Exception e)
      {
        Logger.writeError(new String[] { "MessageMConvert Exception " + e.Message });
      }
      return null;
    }

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
    {
      throw new NotImplementedException();
    }
  }
}
