/*
 * Lets each manual post cell report its ManualPostCellType.
 */
namespace GardaRia.Screens.Manual.Cells
{
    public interface IManualPostCellViewModel
    {
        ManualPostCellType CellType { get; }
    }
}
