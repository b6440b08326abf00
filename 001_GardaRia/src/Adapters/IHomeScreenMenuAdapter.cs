/*
 * Clears the home screen menu items or replaces them with a new list.
 */
using System.Collections.Generic;

namespace GardaRia.Adapters
{
    public interface IHomeScreenMenuAdapter
    {
        void ClearAll();
        void Set(IList<HomeScreenMenuItem> items);
    }
}
