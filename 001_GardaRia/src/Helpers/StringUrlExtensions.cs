/*
 * Classifies URLs by prefix against the configured WebDomain, trying both https and http and
 * ignoring case. It also derives analytics keys and file extensions from strings. Most checks
 * return false, or true for ShouldShowHomeButton, when the URL is null or empty or no provider is
 * given. IsGardaRiaScheduler and IsGifUrl have no such guard.
 */
using System;
using GardaRia.Services.Configurations;
using System.IO;

namespace GardaRia.Helpers
{
    public static class StringUrlExtensions
    {
        public static bool IsNotAllowedUrl(this string url, IConfigurationProvider configurationProvider)
        {
            if (string.IsNullOrEmpty(url) || configurationProvider == null)
            {
                return false;
            }
            // This is a prefix match, so query strings and deeper paths such as "/Join/Step2"
            // still match.
            return url.StartsWith("https://" + configurationProvider.WebDomain + "/Join", StringComparison.OrdinalIgnoreCase)
                || url.StartsWith("http://" + configurationProvider.WebDomain + "/Join", StringComparison.OrdinalIgnoreCase);
        }

        public static bool IsTechnicalPage(this string url)
        {
            // Null or empty counts as technical, as does any about: URL such as about:blank.
            return string.IsNullOrEmpty(url)
                || url.StartsWith("about:", StringComparison.OrdinalIgnoreCase);
        }

        public static bool ShouldClearInstagramCookies(this string url, IConfigurationProvider configurationProvider)
        {
            if (string.IsNullOrEmpty(url) || configurationProvider == null)
            {
                return false;
            }
            return url.StartsWith("https://" + configurationProvider.WebDomain + "/Login/Instagram", StringComparison.OrdinalIgnoreCase)
                || url.StartsWith("http://" + configurationProvider.WebDomain + "/Login/Instagram", StringComparison.OrdinalIgnoreCase);
        }
        public static bool ShouldCleanTwitterCookies(this string url, IConfigurationProvider configurationProvider)
        {
            if (string.IsNullOrEmpty(url) || configurationProvider == null)
            {
                return false;
            }
            return url.StartsWith("https://" + configurationProvider.WebDomain + "/Login/Twitter", StringComparison.OrdinalIgnoreCase)
                || url.StartsWith("http://" + configurationProvider.WebDomain + "/Login/Twitter", StringComparison.OrdinalIgnoreCase);
        }

        public static bool IsWebDomain(this string url, IConfigurationProvider configurationProvider)
        {
            if (string.IsNullOrEmpty(url) || configurationProvider == null)
            {
                return false;
            }

            return url.StartsWith("https://" + configurationProvider.WebDomain, StringComparison.OrdinalIgnoreCase)
                || url.StartsWith("http://" + configurationProvider.WebDomain, StringComparison.OrdinalIgnoreCase)
                || url.ToLowerInvariant().Contains("facebook.com")
                || url.ToLowerInvariant().Contains("instagram.com")
                || url.ToLowerInvariant().Contains("pinterest.com")
                || url.ToLowerInvariant().Contains("twitter.com");
        }

        /// <summary>
        /// Shows the home button everywhere except on WebDomain pages; a missing URL or provider
        /// still shows it.
        /// </summary>
        public static bool ShouldShowHomeButton(this string url, IConfigurationProvider configurationProvider)
        {
            if (string.IsNullOrEmpty(url) || configurationProvider == null)
            {
                return true;
            }

            if (url.StartsWith("https://" + configurationProvider.WebDomain, StringComparison.OrdinalIgnoreCase)
                || url.StartsWith("http://" + configurationProvider.WebDomain, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            return true;
        }

        public static string NormalizeForAnalytics(this string url)
        {
            try
            {
                // A relative or malformed URL throws UriFormatException, which is a
                // FormatException, and yields an empty string. A null URL throws
                // ArgumentNullException, which is not caught.
                var uri = new Uri(url);
                return (uri.Host + uri.AbsolutePath).ToLower();
            }
            catch (FormatException)
            {
                return string.Empty;
            }
        }

        public static bool IsGardaRiaScheduler(this string uri, IConfigurationProvider provider)
        {
            // A null uri or provider throws rather than returning false.
            return uri.StartsWith("https://" + provider.WebDomain + "/Post/Scheduler", StringComparison.OrdinalIgnoreCase)
                || uri.StartsWith("http://" + provider.WebDomain + "/Post/Scheduler", StringComparison.OrdinalIgnoreCase);
        }

        public static bool IsGifUrl(this string url)
        {
            // Only the end of the string is checked, so "x.gif?size=2" gives false.
            return url.EndsWith(".gif", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Returns the normal extension if Path finds one. Otherwise, the text after the last
        /// hyphen in the final path segment, prefixed with a dot, serves as the extension.
        /// </summary>
        public static string GetGardaRiaFileExtension(this string path)
        {
            if (path == null)
            {
                return null;
            }

            string extension = Path.GetExtension(path);
            if (!string.IsNullOrEmpty(extension))
            {
                return extension;
            }
            int length = path.Length;
            int index = length;
            // Scans backwards: "photo-jpg" gives ".jpg", "photo-" gives "", and "a-b/photo" stops
            // at the separator and gives "".
            while (--index >= 0)
            {
                char ch = path[index];

                if (ch == '-')
                {
                    if (index != length - 1)
                    {
                        return "." + path.Substring(index + 1, length - index - 1);
                    }
                    return string.Empty;
                }
                if (ch == Path.DirectorySeparatorChar
                    || ch == Path.AltDirectorySeparatorChar
                    || ch == Path.VolumeSeparatorChar)
                {
                    break;
                }
            }
            return string.Empty;
        }
    }
}
