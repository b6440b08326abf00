/*
 * Finds and stores the user's auth token. FindAuthTokenAsync prefers the value of the configured
 * token cookie and falls back to the token kept in settings when the cookie is missing or empty.
 * ProcessAuthTokenAsync writes the given token to settings, where later lookups find it as the
 * fallback.
 */
using System.Threading.Tasks;
using GardaRia.Adapters;
using GardaRia.Services.Authorization;
using GardaRia.Services.Configurations;
using MetroLog;
using Xamarin.Forms.Internals;

namespace GardaRia.Droid.Services
{
    [Preserve(AllMembers = true)]
    public class AuthTokenProvider : IAuthTokenProvider
    {
        private readonly ICookieAdapter _cookieAdapter;
        private readonly ISettingsAdapter _settingsAdapter;
        private readonly IConfigurationProvider _configProvider;

        private readonly ILogger _logger = LogManagerFactory.DefaultLogManager.GetLogger<AuthTokenProvider>();

        public AuthTokenProvider(ICookieAdapter cookieAdapter, ISettingsAdapter settingsAdapter, IConfigurationProvider configurationProvider)
        {
            _cookieAdapter = cookieAdapter;
            _settingsAdapter = settingsAdapter;
            _configProvider = configurationProvider;
        }

        public async Task<string> FindAuthTokenAsync()
        {
            var cookie = await _cookieAdapter.FindCookieAsync(_configProvider.TknCookieName);
            // A null cookie, or one with a null or empty value, counts as absent, and the settings
            // value is then returned even if it is null or empty.
            return string.IsNullOrEmpty(cookie?.Value) ? _settingsAdapter.UserAuthToken : cookie.Value;
        }

        public Task ProcessAuthTokenAsync(string authToken)
        {
            // Logs only whether the token is empty, never the token itself.
            _logger.Debug("ProcessAuthTokenAsync, token is{0}empty", string.IsNullOrEmpty(authToken) ? " " : " NOT ");

            _settingsAdapter.UserAuthToken = authToken;
            return Task.CompletedTask;
        }
    }
}
