/*
 * Adds a substring test with an explicit comparison and a case-insensitive check against the
 * manual-posts screen key.
 */
using System;

namespace GardaRia.Helpers
{
    public static class StringExtensions
    {
        public static bool Contains(this string source, string toCheck, StringComparison comp)
        {
            // An empty toCheck gives index 0, so it counts as contained.
            return source.IndexOf(toCheck, comp) >= 0;
        }

        public static bool IsOpenManualPostsKey(this string openScreenName)
        {
            return openScreenName.Equals(App.OpenScreenNameManualPosts, StringComparison.OrdinalIgnoreCase);
        }
    }
}
