/*
 * WPF multi-value converter that shows a failure placeholder for one Today app, with value[0] a
 * TodayFailTO and value[1] the TodayPage. It sets the frame's title and an icon keyed by
 * to.mobileMenu.appName, then loads today_fail.xaml. It puts the FAIL_TODAY text in that view's
 * nodata_txt and adds the view to _contents. Exceptions are logged and null is returned.
 */
using GroupOffice.Today.TransObject;
using GroupOffice.Util;
using System;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;

namespace GroupOffice.Today.Convert
{
    class TodayFailConvert : IMultiValueConverter
    {

        public object Convert(object[] value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                TodayFailTO to = value[0] as TodayFailTO;
                StackPanel rootContainer = TodayUtil.getFrame();
                // A null mobileMenu throws here, which the catch turns into a null result.
                TodayUtil.setAppNameAndIcon(rootContainer, to.localViewName, to.mobileMenu.appName, value[1] as TodayPage);
                StackPanel _contents = (StackPanel)rootContainer.FindName("_contents");
                FileStream fileStream;
                string path = System.Windows.Forms.Application.StartupPath + "/Today/UIContent/today_fail.xaml";
                fileStream = new FileStream(path, FileMode.Open, FileAccess.Read);
                Grid downloadingContent = XamlReader.Load(fileStream) as Grid;
                TextBlock nodataTxt = (TextBlock)downloadingContent.FindName("nodata_txt");
                nodataTxt.Text = GroupOffice.Properties.Resources.FAIL_TODAY;
                fileStream.Close();
                _contents.Children.Add(downloadingContent);
                return rootContainer;
            }
            catch (Exception e)
            {
                Logger.writeError("TodayFailConvert Exception " + e.Message);
            }
            return null;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

    }
}
