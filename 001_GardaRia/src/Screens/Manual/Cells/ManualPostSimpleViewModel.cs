/*
 * A cell view model whose only state is a cell type, fixed when it is constructed.
 */
namespace GardaRia.Screens.Manual.Cells
{
    public class ManualPostSimpleViewModel : ViewModelBase, IManualPostCellViewModel
    {
        /// <summary>
        /// Readonly, so the value given to the constructor never changes.
        /// </summary>
        readonly ManualPostCellType _cellType;
        public ManualPostCellType CellType => _cellType;

        public ManualPostSimpleViewModel(ManualPostCellType cellType)
        {
            _cellType = cellType;
        }
    }
}
