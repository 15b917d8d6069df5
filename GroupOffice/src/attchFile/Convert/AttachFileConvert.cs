/*
 * Two WPF multi-value converters build list-item visuals by loading a XAML fragment from a file
 * under the application's startup path on every conversion. AttachFileTimeAndSizeConvert fills a
 * text block with the first bound string and a formatted size. AttachFileConvert shows a file-type
 * icon for an AttachFileSpeech item and attaches a click handler from the AttachFileWindow passed
 * as the second value. Both log any exception and return null, and neither converts back.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media.Imaging;


using System.Windows.Forms;
using System.IO;
using System.Resources;
using GroupOffice.attchFile;
using GroupOffice.AttchFile.Model;
using GroupOffice.Util;
using GroupOffice.Properties;
using GroupOffice.Define;

namespace GroupOffice.AttchFile.Convert
{
    class AttachFileTimeAndSizeConvert : IMultiValueConverter
    {
        /// <summary>
        /// Expects value[0] as display text and value[1] as a numeric string that is parsed as a
        /// size. For example, "10:30" with "2048" yields "10:30 ( " + byteToStr(2048) + " )". A
        /// missing or non-numeric size throws, which is logged, and null is returned.
        /// </summary>
        public object Convert(object[] value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                FileStream fs;
                // The file is read again on every call, so each item gets its own Grid; a WPF
                // element can have only one parent.
                string res = System.Windows.Forms.Application.StartupPath + "/AttachFile/UIContent/file_time_size.xaml";
                fs = new FileStream(res, FileMode.Open, FileAccess.Read);


                Grid grid = XamlReader.Load(fs) as Grid;
                fs.Close();


                // This relies on the fragment containing an element named "_tb".
                TextBlock textBlock = (TextBlock)grid.FindName("_tb");
                string sSize = value[1] as string;

                double supplySize = double.Parse(sSize);
                textBlock.Text = (value[0] as string) + " ( " + StringUtil.byteToStr(supplySize) + " )";
                return grid;

            } catch(Exception e)
            {
                Logger.writeError("AttachFileTimeAndSizeConvert Exception " + e.Message);
            }

            return null;

        }

        /// <summary>
        /// Only one-way binding is supported; writing back throws NotSupportedException.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    class AttachFileConvert : IMultiValueConverter
    {
        /// <summary>
        /// Maps a FileType to an embedded icon resource; any type not listed, including unknown
        /// ones, gets the file_exe icon.
        /// </summary>
        private BitmapImage getFileTypeToIconImage(FileType ft)
        {
            BitmapImage returnImg;
            
                if (ft == FileType.doc)
                {
                    returnImg = ImageUtil.ResourceToBitmapImage(Resources.file_docu_doc);
                }
                else if (ft == FileType.hwp)
                {
                    returnImg = ImageUtil.ResourceToBitmapImage(Resources.file_docu_hwp);
                }
                else if (ft == FileType.pdf)
                {
                    returnImg = ImageUtil.ResourceToBitmapImage(Resources.file_docu_pdf);

                }
                else if (ft == FileType.ppt)
                {
                    returnImg = ImageUtil.ResourceToBitmapImage(Resources.file_docu_ppt);
                }
                else if (ft == FileType.txt)
                {
                    returnImg = ImageUtil.ResourceToBitmapImage(Resources.file_docu_txt);
                }
                else if (ft == FileType.xls)
                {
                    returnImg = ImageUtil.ResourceToBitmapImage(Resources.file_docu_xls);
                }
                else if (ft == FileType.movie)
                {
                    returnImg = ImageUtil.ResourceToBitmapImage(Resources.file_movie);
                }
                else if (ft == FileType.music)
                {
                    returnImg = ImageUtil.ResourceToBitmapImage(Resources.file_music);
                }
                else if (ft == FileType.photo)
                {
                    returnImg = ImageUtil.ResourceToBitmapImage(Resources.file_photo);
                }
                else
                {
                    returnImg = ImageUtil.ResourceToBitmapImage(Resources.file_exe);
                }
            

            return returnImg;

            }
        /// <summary>
        /// Expects value[0] to be the bound item and value[1] the AttachFileWindow. Only items
        /// whose exact type is AttachFileSpeech produce a visual; any other item returns null.
        /// </summary>
        public object Convert(object[] value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                var aw = value[1] as AttachFileWindow;

                if (value[0].GetType() == typeof(AttachFileSpeech))
                {
                    AttachFileSpeech item = value[0] as AttachFileSpeech;

                    FileStream fs;
                    string res = System.Windows.Forms.Application.StartupPath + "/AttachFile/UIContent/message_image.xaml";
                    fs = new FileStream(res, FileMode.Open, FileAccess.Read);


                    Grid bmpImage = XamlReader.Load(fs) as Grid;
                    fs.Close();


                    Image ima = (Image)bmpImage.FindName("_image");
                    // The icon is chosen from the file type derived from the attachment's name,
                    // not from its content.
                    ima.Source = getFileTypeToIconImage(StringUtil.getFileTypeFromPath(item.uploadFile.attName));
                    // Stores the item on the image's Tag, so the click handler can read it from
                    // the sender.
                    ima.Tag = item;
                    // Each conversion creates a new Image, so the handler is attached once per
                    // generated visual.
                    ima.MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(aw.BubbleAttImage_MouseLeftButtonUp);

                    return bmpImage;
                }


            }
            catch (Exception e)
            {
                Logger.writeError("AttachFileConvert Exception " + e.Message);
            }

            return null;
        }

        /// <summary>
        /// Writing back is not supported and throws NotSupportedException.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
