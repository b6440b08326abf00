/*
 * Parses query strings into dictionaries. One reader works on a Uri and merges repeated keys; the
 * other works on a raw string and lets later keys win.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace GardaRia.Helpers
{
    public static class UriExtensions
    {
        public static Dictionary<string, string> DecodeQueryParameters(this Uri uri)
        {
            if (uri == null)
            {
                throw new ArgumentNullException("uri");
            }

            if (uri.Query.Length == 0)
            {
                return new Dictionary<string, string>();
            }

            // Splits on & and ;, then on =. Extra = signs rejoin the value, and repeated keys join
            // with commas, so "?a=1&a=2&b=x=y&c=" gives a "1,2", b "x=y" and c "". Values stay
            // percent-encoded.
            return uri.Query
                .TrimStart(new[] { '?' })
                .Split(new[] { '&', ';' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(parameter => parameter.Split(new[] { '=' }, StringSplitOptions.RemoveEmptyEntries))
                .GroupBy(
                    parts => parts[0],
                    parts => parts.Length > 2 ? string.Join("=", parts, 1, parts.Length - 1) : (parts.Length > 1 ? parts[1] : ""))
                .ToDictionary(grouping => grouping.Key, grouping => string.Join(",", grouping));
        }

        public static IDictionary<string, string> ParseUrlParameters(this string url)
        {
            var urlParameters = new Dictionary<string, string>();

            if (string.IsNullOrWhiteSpace(url))
            {
                return urlParameters;
            }

            // A fragment takes priority over a query, so "cb?x=1#t=a" reads only t; without either
            // mark the whole string is parsed.
            var paramString = url;
            if (url.Contains("#"))
            {
                paramString = url.Substring(url.IndexOf('#') + 1);
            }
            else if (url.Contains("?"))
            {
                paramString = url.Substring(url.IndexOf('?') + 1);
            }

            var properties = paramString.Split('&');
            if (properties == null || !properties.Any())
            {
                return urlParameters;
            }

            foreach (var property in properties)
            {
                // Splitting into at most two parts keeps = inside values. Pairs without = are
                // dropped, and a repeated key overwrites the earlier value.
                var keyValue = property.Split(new[] { '=' }, 2);
                if (keyValue != null && keyValue.Length == 2)
                {
                    urlParameters[keyValue[0]] = keyValue[1];
                }
            }

            return urlParameters;
        }
    }
}
