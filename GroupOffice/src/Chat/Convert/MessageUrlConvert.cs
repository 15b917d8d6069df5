/*
 * Produces link-preview content for outgoing (right) and incoming (left) text messages that
 * contain a URL. Convert marks the model's preview as visible and returns a newly loaded Grid
 * template at once. An async helper then fills that Grid: first with a default preview built from
 * the message text, then with the full view once Open Graph data has been fetched on a background
 * thread. The fetched metadata is stored on the message, so later conversions of the same message
 * skip the fetch. Messages without a URL give null.
 */
namespace GroupOffice.Chat.Convert
{
  using GroupOffice.Chat.Model;
  using GroupOffice.Chat.UrlMeta;
  using GroupOffice.Util;
  using System;
  using System.IO;
  using System.Threading.Tasks;
  using System.Windows.Controls;
  using System.Windows.Data;
  using System.Windows.Markup;

  class UrlRightMessageConvert : IMultiValueConverter
  {
    public object Convert(object[] value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      try
      {
        RightTextSpeech rs = value[0] as RightTextSpeech;
        if (rs.hasUrl)
        {
          rs.urlPreviewVisibility = System.Windows.Visibility.Visible;
          string path = FileUtil.GetApplicationPath() + @"/Chat/UIContent/url_contents.xaml";
          FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read);
          // The Grid is returned before setMetaRight finishes, so the binding shows the default
          // preview first and the same control is updated in place when the metadata arrives.
          Grid g = XamlReader.Load(fs) as Grid;

          setMetaRight(rs, g);

          return g;
        }
        else
        {
          return null;
        }
      }
      catch (Exception e)
      {
        Logger.writeError(new String[] { "UrlRightMessageConvert Exception-", e.Message });
        return null;
      }
    }

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
    {
      throw new NotImplementedException();
    }

    /// <summary>
    /// Runs fire-and-forget from Convert. The await resumes on the captured UI context, so the Grid
    /// can be changed after the fetch.
    /// </summary>
    private async void setMetaRight(RightTextSpeech rs, Grid g)
    {
      if (rs.ogMetaData == null)
      {
        UrlConvert.setDefaultUrlPreview(g, rs.message);
        // FetchOG runs on the thread pool, so the fetch does not block the UI thread.
        Task<OGMeta> t = Task.Run(() =>
        {
          return HtmlTool.FetchOG(StringUtil.getUrlText(rs.message));
        });
        rs.ogMetaData = await t;

      }

      UrlConvert.convertRightUrlView(rs, g);
    }
  }

  class UrlLeftMessageConvert : IMultiValueConverter
  {
    public object Convert(object[] value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      try
      {
        LeftTextSpeech ls = value[0] as LeftTextSpeech;
        if (ls.hasUrl)
        {
          ls.urlPreviewVisibility = System.Windows.Visibility.Visible;
          string path = FileUtil.GetApplicationPath() + @"/Chat/UIContent/url_contents.xaml";
          FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read);
          Grid g = XamlReader.Load(fs) as Grid;

          setMetaLeft(ls, g);
          return g;
        }
        else
        {
          return null;
        }
      }
      catch (Exception e)
      {
        Logger.writeError(new String[] { "UrlLeftMessageConvert Exception-", e.Message });
        return null;
      }


    }

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
    {
      throw new NotImplementedException();
    }

    /// <summary>
    /// Same steps as setMetaRight for incoming messages, ending with the left-hand view.
    /// </summary>
    private async void setMetaLeft(LeftTextSpeech ls, Grid g)
    {

      if (ls.ogMetaData == null)
      {
        UrlConvert.setDefaultUrlPreview(g, ls.message);
        Task<OGMeta> t = Task.Run(() =>
        {
          return HtmlTool.FetchOG(StringUtil.getUrlText(ls.message));
        });

        ls.ogMetaData = await t;

      }
      UrlConvert.convertLeftUrlView(ls, g);
    }
  }
}
