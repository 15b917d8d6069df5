/*
 * Reads the emoticon catalogue from Chat/Emoticon.xml under the application path and turns it into
 * EmoticonItem lists for the UI. LoadTheme returns one item per theme element, numbered by its
 * position. LoadEmoticon takes one of those positions and lists that theme's child entries. Both
 * methods reload the XML on every call and keep no state between calls, so an index from LoadTheme
 * is only meaningful while the file stays unchanged.
 */
using GroupOffice.Chat.Model;
using System.Collections.Generic;

namespace GroupOffice.Chat
{
    public static class ImageLoader
    {
        //테마 이미지를 로드함.
        public static List<EmoticonItem> LoadTheme()
        {
            System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
            doc.Load(GroupOffice.Util.FileUtil.GetApplicationPath() + @"/Chat/Emoticon.xml");

            System.Xml.XmlElement root = doc.DocumentElement;
            System.Xml.XmlNodeList nodes = root.SelectNodes("theme");

            List<EmoticonItem> emoticonlist = new List<EmoticonItem>();
            int i = 0;
            foreach (System.Xml.XmlNode node in nodes)
            {
                EmoticonItem emoticonItem = new EmoticonItem();
                // The theme image is named by the element's first attribute in document order, not
                // by attribute name; a value of smile becomes smile.png.
                emoticonItem.fileName = node.Attributes[0].Value + ".png";

                System.IO.FileInfo fileinfo = new System.IO.FileInfo(GroupOffice.Util.FileUtil.GetApplicationPath() + "/Chat/Image/emoticon/" + emoticonItem.fileName);
                emoticonItem.filePath = fileinfo.FullName;
                // This is the theme's zero-based position, the same number LoadEmoticon expects as
                // themeIndex.
                emoticonItem.index = i;
                emoticonlist.Add(emoticonItem);
                i++;
            }

            return emoticonlist;
        }

        //해당 테마 번호에 해당하는 UI에서 표출할 이모티콘 이미지 리스트를 로드함.
        public static List<EmoticonItem> LoadEmoticon(int themeIndex)
        {
            System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
            doc.Load(GroupOffice.Util.FileUtil.GetApplicationPath() + @"/Chat/Emoticon.xml");

            System.Xml.XmlElement root = doc.DocumentElement;

            System.Xml.XmlNodeList nodes = root.SelectNodes("theme")[themeIndex].ChildNodes;

            List<EmoticonItem> emoticonlist = new List<EmoticonItem>();
            foreach (System.Xml.XmlNode node in nodes)
            {
                EmoticonItem emoticonItem = new EmoticonItem();
                // Entries are read by attribute position: the first gives the emoticon name and
                // the second the image file's base name.
                emoticonItem.emoticonName = node.Attributes[0].Value;
                emoticonItem.fileName = node.Attributes[1].Value + ".png";

                System.IO.FileInfo fileinfo = new System.IO.FileInfo(GroupOffice.Util.FileUtil.GetApplicationPath() + @"\Chat\Image\emoticon\" + emoticonItem.fileName);
                emoticonItem.filePath = fileinfo.FullName;

                emoticonlist.Add(emoticonItem);
            }

            return emoticonlist;
        }
    }
}
