/*
 * Looks up one cookie by name from all the cookies the adapter returns, matching the name
 * case-insensitively.
 */
using System;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using GardaRia.Logging;

namespace GardaRia.Adapters
{
    public static class CookieAdapterExtensions
    {
        public static async Task<Cookie> FindCookieAsync(this ICookieAdapter adapter, string cookieName)
        {
            var cookies = await adapter.GetAllAsync();

            if (cookies == null)
            {
                return null;
            }

            // Cookies with a null or empty value are skipped, so a blank match yields null, as
            // does no match at all.
            return cookies.FirstOrDefault(
                c => c.Name.Equals(cookieName, StringComparison.OrdinalIgnoreCase) && !string.IsNullOrEmpty(c.Value));
        }
    }
}
