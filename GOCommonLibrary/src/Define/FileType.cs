/*
 * File categories with fixed numbers 0 to 9, from document types to photos.
 */
namespace GroupOffice.Define
{
    public enum FileType
    {
        doc = 0,
        hwp = 1,
        pdf = 2,
        ppt = 3,
        txt = 4,
        xls = 5,
        exe = 6,
        movie = 7,
        music =8,
        photo = 9

    }
}
