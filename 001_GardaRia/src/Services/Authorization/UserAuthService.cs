/*
 * Tracks whether the user is signed in by watching a token cookie in the cookie store. The token
 * is kept in a static field shared by all instances and is persisted through IAuthTokenProvider.
 * Navigation callbacks call CheckLoginStatusAsync, which logs in when the cookie appears or
 * changes and logs out when it disappears while a token is held. Login and logout take one static
 * SemaphoreSlim so token swaps never interleave, and they raise LoggedIn or LoggedOut after the
 * lock is released. Logout clears the token, resets settings and deletes cookies, ending with
 * every cookie in the store.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using GardaRia.Adapters;
using GardaRia.Helpers;
using GardaRia.Models.API;
using GardaRia.Services.Authorization;
using GardaRia.Services.Configurations;
using MetroLog;
using Newtonsoft.Json;
using Xamarin.Essentials;

namespace GardaRia.Services.Authorization
{
    public class UserAuthService : IUserAuthService
    {
        private readonly ICookieAdapter _cookieAdapter;
        private readonly GardaRia.Services.Configurations.IConfigurationProvider _configurationProvider;
        private readonly IAuthTokenProvider _authTokenProvider;
        private readonly ISettingsAdapter _settingsAdapter;
        private readonly ILogger _logger = LogManagerFactory.DefaultLogManager.GetLogger<UserAuthService>();
        /// <summary>
        /// Static, so every instance reads the same token, and each constructor call overwrites it
        /// with the stored token.
        /// </summary>
        private static string _webAuthToken;
        /// <summary>
        /// An initial count of 1 makes this a mutual-exclusion lock shared by all instances. Both
        /// LogInAsync and LogOutAsync take it.
        /// </summary>
        private static readonly SemaphoreSlim Semaphore = new SemaphoreSlim(1);
        public UserAuthService(ICookieAdapter cookieAdapter, GardaRia.Services.Configurations.IConfigurationProvider configurationProvider, IAuthTokenProvider authTokenProvider, ISettingsAdapter settingsAdapter)
        {
            _cookieAdapter = cookieAdapter;
            _configurationProvider = configurationProvider;
            _authTokenProvider = authTokenProvider;
            // Waits synchronously on .Result, so construction blocks until the stored token is
            // read. A null or empty result means the service starts unauthenticated.
            _webAuthToken = _authTokenProvider.FindAuthTokenAsync().Result;
            _settingsAdapter = settingsAdapter;
        }

        public string AuthToken => _webAuthToken;

        /// <summary>
        /// Returns the same token as AuthToken; no separate cookie value is kept.
        /// </summary>
        public string WebAuthCookie => _webAuthToken;

        private void SetWebAuthToken(string value)
        {
           _webAuthToken = value;
           // The field changes first and persistence is started without being awaited, so readers
           // see the new token before the provider has stored it.
           _authTokenProvider.ProcessAuthTokenAsync(value).DiscardTask();
        }

        /// <summary>
        /// A null token and an empty token both count as signed out.
        /// </summary>
        public bool IsAuthenticated => !string.IsNullOrEmpty(AuthToken);

        public event EventHandler<LoginEventArgs> LoggedIn;
        public event EventHandler<LogoutEventArgs> LoggedOut;

        private void RaiseLoggedIn(LoginCause cause, string newAuthToken)
        {
            LoggedIn?.Invoke(this, new LoginEventArgs(cause, newAuthToken));
        }

        private void RaiseLoggedOut(LogoutCause cause, string oldAuthToken)
        {
            LoggedOut?.Invoke(this, new LogoutEventArgs(cause, oldAuthToken));
        }

        public Task LogOutAsync(LogoutCause cause)
        {
            return LogOutAsync(null, cause);
        }

        public async Task HandleNavigationRequestedAsync(string url)
        {
            _logger.Debug($"CheckLoginStatusAsync; url = {url}");
            if (url == null)
            {
                _logger.Warn("CheckLoginStatusAsync received null as url!");
                return;
            }

            // At most one of the two cookie sets is cleared per navigation, and the login check
            // runs afterwards either way.
            if (url.ShouldClearInstagramCookies(_configurationProvider))
            {
                await this._cookieAdapter.DeleteAllAsync("api.instagram.com");
                await this._cookieAdapter.DeleteAllAsync("www.instagram.com");
                await this._cookieAdapter.DeleteAllAsync("instagram.com");
            }
            else if (url.ShouldCleanTwitterCookies(_configurationProvider))
            {
                await this._cookieAdapter.DeleteAllAsync("api.twitter.com");
                await this._cookieAdapter.DeleteAllAsync("twitter.com");
            }

            await CheckLoginStatusAsync();
        }

        public Task HandleNavigationCommittedAsync(string url)
        {
            _logger.Debug($"CheckLoginStatusAsync; url = {url}");
            if (url == null)
            {
                _logger.Warn("CheckLoginStatusAsync received null as url!");
                return Task.CompletedTask;
            }
            return CheckLoginStatusAsync();
        }

        private async Task CheckLoginStatusAsync()
        {
            var tokenCookie = await _cookieAdapter.FindCookieAsync(_configurationProvider.TknCookieName);
            // If a token is held and no cookie is found, the user is logged out. If a cookie is
            // present, LogInAsync runs with its value, which does nothing when the value is
            // unchanged. With neither a token nor a cookie, nothing happens.
            if (!string.IsNullOrEmpty(_webAuthToken) && tokenCookie == null)
            {
                await LogOutAsync(null, LogoutCause.UserLoggedOut);
            }else if (tokenCookie != null)
            {
                await LogInAsync(tokenCookie.Value);    
            }
        }

        private async Task LogOutAsync(string tokenToInvalidate, LogoutCause cause)
        {
            _logger.Debug($"LogOutAsync; hasTokenToInvalidate = {tokenToInvalidate != null}");

            bool hasLock = false;

            // UserLoggedOut forces the logout even when no token is held or the named token is
            // stale.
            bool forceLogout = cause == LogoutCause.UserLoggedOut;
            string oldAuthToken = null;
            try
            {
                await Semaphore.WaitAsync();
                hasLock = true;
                if (forceLogout)
                {
                    await LogOutInternalAsync();
                }
                else if (_webAuthToken != null)
                {
                    // A specific token is cleared only while it is still current, so a late
                    // request to invalidate an old token cannot end a newer session.
                    if (tokenToInvalidate == _webAuthToken || tokenToInvalidate == null)
                    {
                        await LogOutInternalAsync();
                    }
                }
                else
                {
                    _logger.Info("No need to continue, user is already logged out");
                }
            }
            catch (Exception e)
            {
                // The error is logged and swallowed, and execution still reaches the LoggedOut
                // event below.
                _logger.Error("Error on logout", e);
            }
            finally
            {
                if(hasLock)
                    Semaphore.Release();
            }
            async Task LogOutInternalAsync()
            {
                // For a non-forced logout, this returns early when no token is held or when a
                // different specific token was named.
                if (!forceLogout && (AuthToken == null || tokenToInvalidate != _webAuthToken && tokenToInvalidate != null))
                {
                    _logger.Info("No need to continue");
                    return;
                }

                oldAuthToken = AuthToken;
                SetWebAuthToken(null);
                _settingsAdapter.ResetToDefaults();

                if (_configurationProvider.ClearFacebookCookiesOnLogout)
                {
                    await _cookieAdapter.DeleteAllAsync("login.facebook.com");
                    await _cookieAdapter.DeleteAllAsync("www.facebook.com");
                    await _cookieAdapter.DeleteAllAsync("facebook.com");
                }                    
                
                await _cookieAdapter.DeleteAllAsync(_configurationProvider.WebDomain);
                await _cookieAdapter.DeleteAllAsync(_configurationProvider.ApiDomain);
                // Deleting all cookies even the ones not related to our domain
                await _cookieAdapter.DeleteAllAsync();
            }

            // Reached on every path, including when nothing was cleared, in which case the event
            // carries a null oldAuthToken.
            _logger.Info("Logged out");
            RaiseLoggedOut(cause, oldAuthToken);
        }

        private async Task LogInAsync(string authToken)
        {
            _logger.Debug("LogInAsync");
            // This check runs without the lock to skip the common no-change case. It is repeated
            // inside the lock because another caller may set the token in between. An early return
            // there skips the LoggedIn event.
            if (_webAuthToken == authToken || authToken == null)
            {
                _logger.Info("No need to continue, user is already auth'd with current token (or auth token is null)");
                return;
            }
            bool hasLock = false;
            string oldAuthToken = null;
            try
            {
                await Semaphore.WaitAsync();
                hasLock = true;
                if (_webAuthToken == authToken)
                {
                    _logger.Info("No need to continue, user is already auth'd with current token");
                    return;
                }

                oldAuthToken = _webAuthToken;
                SetWebAuthToken(authToken);
            }
            finally
            {
                if(hasLock)
                    Semaphore.Release();
            }

            // An empty old token means a fresh login: going from null to "abc" raises
            // UserLoggedIn, while going from "abc" to "def" raises AuthTokenUpdated.
            if (string.IsNullOrEmpty(oldAuthToken))
            {
                _logger.Info("Logged in");
                RaiseLoggedIn(LoginCause.UserLoggedIn,AuthToken);
            }
            else
            {
                _logger.Info("Already logged in, but auth token was updated");
                RaiseLoggedIn(LoginCause.AuthTokenUpdated,AuthToken);
            }
        }
    }
}
