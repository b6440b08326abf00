using GardaRia.Adapters;
using ME.Leolin.Shortcutbadger;
using Xamarin.Forms.Internals;

namespace GardaRia.Droid.Adapters
{
    /// <summary>
    /// The count on the launcher icon, through ShortcutBadger; 0 removes it.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class BadgeAdapter : IBadgeAdapter
    {
        public int Badge
        {
            set => ShortcutBadger.ApplyCount(Android.App.Application.Context, value);
        }
    }
}
