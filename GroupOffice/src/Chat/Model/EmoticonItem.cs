/*
 * Data holder for one theme or emoticon image, filled in by ImageLoader.
 */
using System;

namespace GroupOffice.Chat.Model
{
    public class EmoticonItem
    {
        public String emoticonName { get; set; }
        public String filePath { get; set; }
        public String fileName { get; set; }
        public int index { get; set; }
    }
}
