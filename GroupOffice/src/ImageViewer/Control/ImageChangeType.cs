/*
 * Ways an image viewer can rescale its picture: expand, reduce, fit, original.
 */
namespace GroupOffice.ImageViewer.Control
{
    public enum ImageChangeType
    {
        Expand,

        Reduce,

        FitImage,

        OriginImage
    }
}
