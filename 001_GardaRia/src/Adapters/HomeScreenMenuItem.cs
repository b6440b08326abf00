/*
 * Immutable description of one home-screen shortcut: its identifier, short label, icon file name
 * and a long label, all fixed at construction.
 */
namespace GardaRia.Adapters
{
    public sealed class HomeScreenMenuItem
    {
        /// <summary>
        /// Held privately with no accessor, unlike the other three values.
        /// </summary>
        private readonly string _longLabel;

        public HomeScreenMenuItemId Id { get; }

        public string ShortLabel { get; }

        public string Icon { get; }

        public HomeScreenMenuItem(
            HomeScreenMenuItemId id,
            string shortLabel,
            string longLabel,
            string icon)
        {
            this.Id = id;
            this.ShortLabel = shortLabel;
            this._longLabel = longLabel;
            this.Icon = icon;
        }
    }
}
