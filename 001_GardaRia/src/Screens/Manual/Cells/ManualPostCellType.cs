/*
 * Pending and posted cells, each image, link-only or text-only, plus a history label.
 */
namespace GardaRia.Screens.Manual.Cells
{
    public enum ManualPostCellType
    {
        PendingPostImage,
        PendingPostLinkOnly,
        PendingPostTextOnly,
        LabelHistory,
        AlreadyPostedImage,
        AlreadyPostedLinkOnly,
        AlreadyPostedTextOnly
    }
}
