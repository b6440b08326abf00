/*
 * Attachment formats numbered explicitly, with Unknown as zero and therefore the default.
 */
namespace GardaRia.Models.API
{
    public enum SharingAttachmentType
    {
        Unknown = 0,
        Jpeg = 1,
        Png = 2,
        Gif = 3,
        Mp4 = 4,
        QuickTime = 5
    }
}
