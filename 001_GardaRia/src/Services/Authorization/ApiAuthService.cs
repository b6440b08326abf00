/*
 * Runs the app's sign-in and sign-up flows against the backend API and picks a default timezone
 * entry for the device. Each public flow first gets a credential: a Facebook token (after logging
 * the SDK user out), an Apple identity token, or typed user details. It sends that credential
 * through the API client and wraps the outcome in a response holding either a URI or an error
 * string. On success, every flow raises Sent with a cause and the returned token before returning
 * the URI, so subscribers get the token before the caller gets the result. The Facebook and Apple
 * flows turn exceptions into error strings, while the manual create and login flows let exceptions
 * reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GardaRia.Adapters;
using GardaRia.Models;
using GardaRia.Models.API;
using GardaRia.Networking;
using GardaRia.Services.Configurations;
using MetroLog;

namespace GardaRia.Services.Authorization
{
    /// <summary>
    /// Keeps no mutable state apart from the Sent subscribers. All collaborators are injected once
    /// through the constructor and only read afterwards.
    /// </summary>
    public class ApiAuthService : IApiAuthService
    {
        private readonly IApiClient _apiClient;
        private readonly IFacebookLoginAdapter _facebookLoginAdapter;
        private readonly IAppleSignInAdapter _appleSignInAdapter;
        private readonly IConfigurationProvider _configurationProvider;
        private readonly IErrorMessageFactory _errorMessageFactory;

        /// <summary>
        /// Raised only on a successful path, once per call, with the cause identifying which flow
        /// produced the token. Every failure path returns without raising it.
        /// </summary>
        public event EventHandler<ApiAuthEventArgs> Sent;

        private readonly ILogger _logger = LogManagerFactory.DefaultLogManager.GetLogger<ApiAuthService>();

        public ApiAuthService(IApiClient apiClient,
                              IFacebookLoginAdapter facebookLoginAdapter,
                              IAppleSignInAdapter appleSignInAdapter,
                              IConfigurationProvider configurationProvider,
                              IErrorMessageFactory errorMessageFactory)
        {
            _apiClient = apiClient;
            _facebookLoginAdapter = facebookLoginAdapter;
            _appleSignInAdapter = appleSignInAdapter;
            _configurationProvider = configurationProvider;
            _errorMessageFactory = errorMessageFactory;
        }

        /// <summary>
        /// The null-conditional invoke makes having no subscribers harmless. Handlers run
        /// synchronously before the flow returns. Inside the try-wrapped flows, a throwing handler
        /// is caught and reported as an unexpected error even though the API call succeeded. In
        /// CreateAccountAsync and LogInAsync, such an exception reaches the caller instead.
        /// </summary>
        private void RaiseSent(ApiAuthCause cause, string authToken)
            => Sent?.Invoke(this, new ApiAuthEventArgs(cause, authToken));

        /// <summary>
        /// Logs out of the Facebook SDK, logs in again with the read permissions from
        /// configuration, exchanges the resulting token with the API, and returns the URI from the
        /// API payload.
        /// </summary>
        public async Task<ApiClientResponse<Uri, string>> FacebookLogInAsync()
        {
            _logger.Debug("FacebookLogInAsync");

            try
            {
                // The current SDK user is cleared before a new login is requested. If LogOut
                // reports false, the flow stops here with a generic failure and never attempts the
                // login.
                var logoutOk = await _facebookLoginAdapter.LogOut();
                if (!logoutOk)
                {
                    _logger.Error("FacebookLogInAsync: Cannot log the current Facebook SDK user out.");
                    return new ApiClientResponse<Uri, string>("Facebook authorization failed.");
                }
                _logger.Debug("FacebookLogInAsync: Logged out from Facebook SDK successfully.");

                var result = await _facebookLoginAdapter.LogInAsync(_configurationProvider.FacebookReadPermissions);
                // A null login result ends the flow with the same message as a failed logout, so
                // the caller cannot tell the two apart.
                if (result == null)
                {
                    _logger.Warn("FacebookLogInAsync: Result (read) is null, ignoring...");
                    return new ApiClientResponse<Uri, string>("Facebook authorization failed.");
                }
                _logger.Debug("FacebookLogInAsync: Result (read) is OK, continuing...");

                var requestModel = new FacebookLoginRequestModel { FacebookToken = result.TokenString };
                var response = await _apiClient.FacebookLogInAsync(requestModel);
                // The login flows check only IsOk. Once it passes, response.Data is dereferenced
                // directly for both the token and the URI.
                if (!response.IsOk)
                {
                    _logger.Warn("API request with Facebook failed, error = {0}", response.Error);
                    return new ApiClientResponse<Uri, string>(_errorMessageFactory.GetErrorMessage(response));
                }
                _logger.Debug("FacebookLogInAsync: API result is OK");

                // Raised before the return, so listeners have the new token by the time the caller
                // receives the URI.
                RaiseSent(ApiAuthCause.LoginFacebook, response.Data.Token);

                return new ApiClientResponse<Uri, string>(response.Data.GetUri());
            }
            catch (Exception e)
            {
                // Reached for any exception from the adapters, the API client, the error factory
                // or a Sent handler. The exception message is embedded in the returned error, so
                // this method does not throw.
                _logger.Error("Cannot login", e);
                return new ApiClientResponse<Uri, string>($"Unexpected error: {e.Message}. Please try again.");
            }
        }

        /// <summary>
        /// Same shape as the Facebook login but without a logout step. The Apple adapter is asked
        /// to sign in directly, and its identity token is sent to the API.
        /// </summary>
        public async Task<ApiClientResponse<Uri, string>> AppleSignInAsync()
        {
            _logger.Debug("AppleSignInAsync");

            try
            {
                var result = await _appleSignInAdapter.SignInAsync();
                if (result == null)
                {
                    _logger.Warn("AppleSignInAsync: Result is null, ignoring...");
                    return new ApiClientResponse<Uri, string>("Apple authorization failed.");
                }

                var requestModel = new AppleLoginRequestModel { IdentityToken = result.IdentityToken };
                var response = await _apiClient.AppleLogInAsync(requestModel);
                if (!response.IsOk)
                {
                    _logger.Warn("API request with Apple failed, error = {0}", response.Error);
                    return new ApiClientResponse<Uri, string>(_errorMessageFactory.GetErrorMessage(response));
                }
                _logger.Debug("AppleSignInAsync: API result is OK");

                RaiseSent(ApiAuthCause.LoginApple, response.Data.Token);

                return new ApiClientResponse<Uri, string>(response.Data.GetUri());
            }
            catch (Exception e)
            {
                _logger.Error("Cannot login", e);
                return new ApiClientResponse<Uri, string>($"Unexpected error: {e.Message}. Please try again.");
            }
        }

        /// <summary>
        /// Unlike FacebookLogInAsync, this requests the publish permissions and calls the sign-up
        /// endpoint, sending the caller's timezone and email with the token.
        /// </summary>
        public async Task<ApiClientResponse<Uri, string>> CreateAccountWithFacebookAsync(string timezone, string email)
        {
            _logger.Debug("CreateAccountWithFacebookAsync");

            try
            {
                var logoutOk = await _facebookLoginAdapter.LogOut();
                if (!logoutOk)
                {
                    _logger.Error("CreateAccountWithFacebookAsync: Cannot log the current Facebook SDK user out.");
                    return new ApiClientResponse<Uri, string>("Facebook authorization failed.");
                }
                _logger.Debug("CreateAccountWithFacebookAsync: Logged out from Facebook SDK successfully.");

                // Publish permissions are used here, while FacebookLogInAsync uses the read
                // permissions.
                var result = await _facebookLoginAdapter.LogInAsync(_configurationProvider.FacebookPublishPermissions);
                if (result == null)
                {
                    _logger.Warn("CreateAccountWithFacebookAsync: Result (publish) is null, ignoring...");
                    return new ApiClientResponse<Uri, string>("Facebook authorization failed.");
                }
                _logger.Debug("CreateAccountWithFacebookAsync: Result (publish) is OK, continuing...");

                var requestModel = new FacebookSignUpRequestModel
                {
                    Timezone = timezone,
                    Email = email,
                    FacebookToken = result.TokenString
                };
                var response = await _apiClient.FacebookSignUpAsync(requestModel);
                // The sign-up and manual flows validate in three stages: a request-level error,
                // then a missing payload, then errors reported inside the payload. Each stage
                // passes the whole response to the error factory, which decides the user-facing
                // text.
                if (response.HasError)
                {
                    _logger.Warn("CreateAccountWithFacebookAsync: Account (Facebook) wasn't created: {0}", response.Error);
                    return new ApiClientResponse<Uri, string>(_errorMessageFactory.GetErrorMessage(response));
                }
                if (!response.HasData)
                {
                    _logger.Warn("CreateAccountWithFacebookAsync: Account (Facebook) wasn't created: no data in the server response");
                    return new ApiClientResponse<Uri, string>(_errorMessageFactory.GetErrorMessage(response));
                }
                // Reached only after HasData has passed, so the payload-level error flag is
                // checked on data the server actually returned.
                if (response.Data.HasErrors)
                {
                    _logger.Warn("CreateAccountWithFacebookAsync: Account (Facebook) wasn't created: response data has errors");
                    return new ApiClientResponse<Uri, string>(_errorMessageFactory.GetErrorMessage(response));
                }
                _logger.Debug("CreateAccountWithFacebookAsync: Account (Facebook) is created successfully");

                RaiseSent(ApiAuthCause.AccountCreatedFacebook, response.Data.Token);

                return new ApiClientResponse<Uri, string>(response.Data.GetUri());
            }
            catch (Exception e)
            {
                _logger.Error("Cannot create account with Facebook", e);
                return new ApiClientResponse<Uri, string>($"Unexpected error: {e.Message}. Please try again.");
            }
        }

        /// <summary>
        /// The Apple sign-up request carries only the timezone and the identity token; no email
        /// parameter exists for this flow.
        /// </summary>
        public async Task<ApiClientResponse<Uri, string>> CreateAccountWithAppleAsync(string timezone)
        {
            _logger.Debug("CreateAccountWithAppleAsync");

            try
            {
                var result = await _appleSignInAdapter.SignInAsync();
                if (result == null)
                {
                    _logger.Warn("CreateAccountWithAppleAsync: Result is null, ignoring...");
                    return new ApiClientResponse<Uri, string>("Apple authorization failed.");
                }
                _logger.Debug("CreateAccountWithAppleAsync: result is OK, continuing...");

                var requestModel = new AppleSignUpRequestModel
                {
                    Timezone = timezone,
                    IdentityToken = result.IdentityToken
                };
                var response = await _apiClient.AppleSignUpAsync(requestModel);
                if (response.HasError)
                {
                    _logger.Warn("CreateAccountWithAppleAsync: Account (Apple) wasn't created: {0}", response.Error);
                    return new ApiClientResponse<Uri, string>(_errorMessageFactory.GetErrorMessage(response));
                }
                if (!response.HasData)
                {
                    _logger.Warn("CreateAccountWithAppleAsync: Account (Apple) wasn't created: no data in the server response");
                    return new ApiClientResponse<Uri, string>(_errorMessageFactory.GetErrorMessage(response));
                }
                if (response.Data.HasErrors)
                {
                    _logger.Warn("CreateAccountWithAppleAsync: Account (Apple) wasn't created: response data has errors");
                    return new ApiClientResponse<Uri, string>(_errorMessageFactory.GetErrorMessage(response));
                }
                _logger.Debug("CreateAccountWithAppleAsync: Account (Apple) is created successfully");

                RaiseSent(ApiAuthCause.AccountCreatedApple, response.Data.Token);

                return new ApiClientResponse<Uri, string>(response.Data.GetUri());
            }
            catch (Exception e)
            {
                _logger.Error("Cannot create account with Apple", e);
                return new ApiClientResponse<Uri, string>($"Unexpected error: {e.Message}. Please try again.");
            }
        }

        /// <summary>
        /// Sends typed details to the create-account endpoint. There is no try/catch here, so a
        /// thrown exception from the API client, the factory or a Sent handler propagates to the
        /// caller rather than becoming an error response.
        /// </summary>
        public async Task<ApiClientResponse<Uri, string>> CreateAccountAsync(string firstName, string lastName, string password, string timezone, string email)
        {
            _logger.Debug("Create Account requested");

            var requestModel = new SignUpRequestModel
            {
                Password = password,
                Timezone = timezone,
                Email = email,
                FirstName = firstName,
                LastName = lastName,
            };

            var response = await _apiClient.CreateAccountAsync(requestModel);
            if (response.HasError)
            {
                _logger.Warn("Account wasn't created: {0}", response.Error);
                return new ApiClientResponse<Uri, string>(_errorMessageFactory.GetErrorMessage(response));
            }
            if (!response.HasData)
            {
                _logger.Warn("Account wasn't created: no data in the server response");
                return new ApiClientResponse<Uri, string>(_errorMessageFactory.GetErrorMessage(response));
            }
            if (response.Data.HasErrors)
            {
                _logger.Warn("Account wasn't created: response data has errors");
                return new ApiClientResponse<Uri, string>(_errorMessageFactory.GetErrorMessage(response));
            }
            _logger.Debug("Account is created successfully");

            RaiseSent(ApiAuthCause.AccountCreatedManual, response.Data.Token);

            return new ApiClientResponse<Uri, string>(response.Data.GetUri());
        }

        /// <summary>
        /// Sends the username and password as a login request and applies the same three-stage
        /// checks as the sign-up flows. Like CreateAccountAsync, it has no exception handling of
        /// its own.
        /// </summary>
        public async Task<ApiClientResponse<Uri, string>> LogInAsync(string username, string password)
        {
            _logger.Debug("LogInAsync");

            var request = new LoginRequestModel
            {
                Username = username,
                Password = password
            };

            var response = await _apiClient.LogInAsync(request);
            if (response.HasError)
            {
                _logger.Warn("Login failed: {0}", response.Error);
                return new ApiClientResponse<Uri, string>(_errorMessageFactory.GetErrorMessage(response));
            }
            if (!response.HasData)
            {
                _logger.Warn("Login failed: no data in the server response");
                return new ApiClientResponse<Uri, string>(_errorMessageFactory.GetErrorMessage(response));
            }
            if (response.Data.HasErrors)
            {
                _logger.Warn("Login failed: response data has errors");
                return new ApiClientResponse<Uri, string>(_errorMessageFactory.GetErrorMessage(response));
            }
            _logger.Debug("Login is performed successfully");

            RaiseSent(ApiAuthCause.LoginManual, response.Data.Token);

            return new ApiClientResponse<Uri, string>(response.Data.GetUri());
        }

        /// <summary>
        /// Chooses an entry from the server's list in three tiers. First comes a known US zone
        /// matched by daylight abbreviations, then an exact display-name match, then the first
        /// entry at or east of the local base offset. Returns null for a null or empty list, or
        /// when no tier matches.
        /// </summary>
        public TimezonesResponseModel GetPrioritizedTimezone(IEnumerable<TimezonesResponseModel> timezones)
        {
            // Any() enumerates the sequence, and later tiers enumerate it again, so a lazily built
            // sequence may be evaluated several times.
            if (timezones == null || !timezones.Any())
            {
                return null;
            }

            var timezone = TimeZoneInfo.Local;

            // The abbreviation tier runs only for zones with daylight saving time. It compares
            // exact StandardName/DaylightName pairs, so it matches only where the platform reports
            // names such as "PST" and "PDT". Otherwise control falls through to the name tier.
            if (timezone.SupportsDaylightSavingTime)
            {
                if (timezone.StandardName == "PST" &&
                    timezone.DaylightName == "PDT")
                {
                    // If the mapped Id is missing from the list, the other abbreviation branches
                    // are not tried. Control falls straight through to the display-name match.
                    var result = timezones.FirstOrDefault(tz => tz.Id == "Pacific Standard Time");
                    if (result != null)
                    {
                        return result;
                    }
                }
                else if (timezone.StandardName == "EST" &&
                         timezone.DaylightName == "EDT")
                {
                    var result = timezones.FirstOrDefault(tz => tz.Id == "Eastern Standard Time");
                    if (result != null)
                    {
                        return result;
                    }
                }
                else if (timezone.StandardName == "CST" &&
                         timezone.DaylightName == "CDT")
                {
                    var result = timezones.FirstOrDefault(tz => tz.Id == "Central Standard Time");
                    if (result != null)
                    {
                        return result;
                    }
                }
                else if (timezone.StandardName == "MST" &&
                         timezone.DaylightName == "MDT")
                {
                    var result = timezones.FirstOrDefault(tz => tz.Id == "Mountain Standard Time");
                    if (result != null)
                    {
                        return result;
                    }
                }
                else if (timezone.StandardName == "HST" &&
                         timezone.DaylightName == "HDT")
                {
                    var result = timezones.FirstOrDefault(tz => tz.Id == "Hawaiian Standard Time");
                    if (result != null)
                    {
                        return result;
                    }
                }
                else if (timezone.StandardName == "AKST" &&
                         timezone.DaylightName == "AKDT")
                {
                    var result = timezones.FirstOrDefault(tz => tz.Id == "Alaskan Standard Time");
                    if (result != null)
                    {
                        return result;
                    }
                }
            }

            // The TimeSpan offset is formatted with its default format. For example, a base offset
            // of minus eight hours gives "(-08:00:00) " followed by the local DisplayName, and
            // this string must equal an entry's Name exactly.
            var name = $"({timezone.BaseUtcOffset}) {TimeZoneInfo.Local.DisplayName}";
            var nameMatch = timezones.FirstOrDefault(tz => tz.Name == name);
            if (nameMatch != null)
            {
                return nameMatch;
            }

            // The result depends on list order, because the first qualifying entry wins. With
            // local offset -07:00 and entries at -10, -8, -7 and -5 hours in that order, the -7
            // entry is returned. If every entry lies west of the local offset, the result is null.
            // Only the base offset is used, so current daylight time does not shift the choice.
            return timezones.FirstOrDefault(tz => tz.UtcOffset >= timezone.BaseUtcOffset);
        }
    }

    /// <summary>
    /// The payload of Sent: which flow succeeded and the token the API returned. Both values are
    /// fixed at construction.
    /// </summary>
    public class ApiAuthEventArgs : EventArgs
    {
        public ApiAuthCause Cause { get; }

        public string AuthToken { get; }

        public ApiAuthEventArgs(ApiAuthCause cause, string authToken)
        {
            Cause = cause;
            AuthToken = authToken;
        }
    }

    /// <summary>
    /// An immutable pair of a login cause and the token that became current. Both properties are
    /// set only by the constructor.
    /// </summary>
    public class LoginEventArgs : EventArgs
    {
        public LoginCause Cause { get; }

        public string NewAuthToken { get; }

        public LoginEventArgs(LoginCause cause, string newAuthToken)
        {
            Cause = cause;
            NewAuthToken = newAuthToken;
        }
    }

    /// <summary>
    /// An immutable pair of a logout cause and the token that was in use before the logout. Both
    /// properties are set only by the constructor.
    /// </summary>
    public class LogoutEventArgs : EventArgs
    {
        public LogoutCause Cause { get; }

        public string OldAuthToken { get; }

        public LogoutEventArgs(LogoutCause cause, string oldAuthToken)
        {
            Cause = cause;
            OldAuthToken = oldAuthToken;
        }
    }
}
