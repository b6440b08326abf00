using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Android.Webkit;
using GardaRia.Adapters;
using GardaRia.Services.Configurations;
using Xamarin.Forms.Internals;

namespace GardaRia.Droid.Adapters
{
    /// <summary>
    /// The web views' cookies, kept by the process-wide CookieManager.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class CookieAdapter : ICookieAdapter
    {
        private readonly IConfigurationProvider _configurationProvider;

        public CookieAdapter(IConfigurationProvider configurationProvider)
        {
            _configurationProvider = configurationProvider;
        }

        /// <summary>
        /// The cookies the web view sends to the web app.
        /// </summary>
        public Task<IEnumerable<Cookie>> GetAllAsync()
        {
            return Task.FromResult(GetCookies(_configurationProvider.WebDomain));
        }

        /// <summary>
        /// CookieManager cannot remove one cookie, so each is overwritten with one that has already
        /// expired, both as a host cookie and as a domain cookie.
        /// </summary>
        public Task DeleteAllAsync(string domain)
        {
            foreach (var cookie in GetCookies(domain))
            {
                CookieManager.Instance.SetCookie(Url(domain), $"{cookie.Name}=; Max-Age=0");
                CookieManager.Instance.SetCookie(Url(domain), $"{cookie.Name}=; Max-Age=0; Domain={cookie.Domain}");
            }

            CookieManager.Instance.Flush();
            return Task.CompletedTask;
        }

        public Task DeleteAllAsync()
        {
            CookieManager.Instance.RemoveAllCookies(null);
            CookieManager.Instance.Flush();
            return Task.CompletedTask;
        }

        private string Url(string domain) => $"{_configurationProvider.Scheme}://{domain}";

        /// <summary>
        /// Parses the "a=b; c=d" string CookieManager gives for the domain.
        /// </summary>
        private IEnumerable<Cookie> GetCookies(string domain)
        {
            var host = new Uri(Url(domain)).Host;

            return (CookieManager.Instance.GetCookie(Url(domain)) ?? string.Empty)
                .Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(pair => pair.Split(new[] { '=' }, 2))
                .Where(pair => pair[0].Trim().Length > 0)
                .Select(pair => new Cookie(pair[0].Trim(), pair.Length > 1 ? pair[1].Trim() : string.Empty, "/", host))
                .ToList();
        }
    }
}
