/*
 * Chooses, for each bound item, one of seven settable data templates according to the item's
 * CellType.
 */
using Xamarin.Forms;

namespace GardaRia.Screens.Manual.Cells
{
	public class ManualPostTemplateSelector : DataTemplateSelector
	{
        public DataTemplate PendingPostImageTemplate { get; set; }

        public DataTemplate PendingPostLinkOnlyTemplate { get; set; }

		public DataTemplate PendingPostTextOnlyTemplate { get; set; }

		public DataTemplate LabelHistoryTemplate { get; set; }

        public DataTemplate AlreadyPostedImageTemplate { get; set; }

        public DataTemplate AlreadyPostedLinkOnlyTemplate { get; set; }

        public DataTemplate AlreadyPostedTextOnlyTemplate { get; set; }

        /// <summary>
        /// Each case returns its property as it stands, so a template left unset yields null for
        /// that cell type.
        /// </summary>
        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
		{
			// Every item must implement IManualPostCellViewModel, because this direct cast throws
			// InvalidCastException for any other object.
			var cell = (IManualPostCellViewModel)item;

            switch (cell.CellType)
            {
                case ManualPostCellType.PendingPostImage:
                    return PendingPostImageTemplate;

                case ManualPostCellType.PendingPostLinkOnly:
                    return PendingPostLinkOnlyTemplate;

                case ManualPostCellType.PendingPostTextOnly:
                    return PendingPostTextOnlyTemplate;

                case ManualPostCellType.LabelHistory:
                    return LabelHistoryTemplate;

                case ManualPostCellType.AlreadyPostedImage:
                    return AlreadyPostedImageTemplate;

                case ManualPostCellType.AlreadyPostedLinkOnly:
                    return AlreadyPostedLinkOnlyTemplate;

                case ManualPostCellType.AlreadyPostedTextOnly:
                    return AlreadyPostedTextOnlyTemplate;

            // Any CellType value not matched above, such as a value cast from an unlisted integer,
            // throws here rather than falling back to a default template.
            default:
                throw new System.ArgumentException($"The type {cell.CellType} is not supported");
            }
        }
    }
}
