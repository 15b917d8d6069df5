/*
 * Holds one viewable attachment: its id, display name, size text and small-photo path, all
 * settable strings.
 */
namespace GroupOffice.ImageViewer.Entity
{
    public class ImageViewerItem
    {
        public ImageViewerItem()
        {

        }

        public string attId { get; set; }

        public string attName { get; set; }

        public string attSize { get; set; }

        public string photoSmallFullPath { get; set; }
    }
}
