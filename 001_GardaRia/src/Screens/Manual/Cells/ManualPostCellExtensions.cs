/*
 * Collects the unposted post cells from a cell list, up to or from a given post.
 */
using System.Collections.Generic;
using System.Linq;

namespace GardaRia.Screens.Manual.Cells
{

    public static class ManualPostCellExtensions
    {

        /// <summary>
        /// Take(index + 1) includes postVM itself if unposted; for index 2, cells 0 to 2 are
        /// scanned.
        /// </summary>
        public static IList<ManualPostViewModel> GetAllAbove(this IList<IManualPostCellViewModel> self, ManualPostViewModel postVM)
        {
            var index = self.IndexOf(postVM);
            // An absent post yields an empty array.
            if (index < 0)
            {
                return new ManualPostViewModel[0];
            }

            return self
                .Take(index + 1)
                .OfType<ManualPostViewModel>()
                .Where(next => !next.IsPosted)
                .ToList();
        }

        public static IList<ManualPostViewModel> GetAllBelow(this IList<IManualPostCellViewModel> self, ManualPostViewModel postVM)
        {
            var index = self.IndexOf(postVM);
            if (index < 0)
            {
                return new ManualPostViewModel[0];
            }

            // Skip(index) also keeps postVM, so both directions include it.
            return self
                .Skip(index)
                .OfType<ManualPostViewModel>()
                .Where(next => !next.IsPosted)
                .ToList();
        }

    }

}
