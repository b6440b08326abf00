/*
 * Dispatches app commands from push data and from gardaria URLs to a fixed table built in the
 * constructor. Each table entry pairs a command name and a GardaRiaCommandType with a handler
 * delegate. The URL entry points check the scheme and host, decode the query into a dictionary and
 * pass it to the string-based dispatcher. That dispatcher looks the command up ignoring case, runs
 * its handler and swallows any failure. Most handlers call one service and return an empty result,
 * while Facebook native auth returns a URL or a script for the web view. mailto: links are handled
 * separately, and IsTechnicalUrl separates web view schemes from all others.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using GardaRia.Adapters;
using GardaRia.Adapters.Sharing;
using GardaRia.Helpers;
using GardaRia.Models;
using GardaRia.Networking.PushHandlers;
using GardaRia.Screens.Diagnostic;
using GardaRia.Screens.IAP;
using GardaRia.Services;
using GardaRia.Services.Authorization;
using GardaRia.Services.Configurations;
using GardaRia.Services.Sharing;
using MetroLog;
using Newtonsoft.Json;

namespace GardaRia.Networking
{
    /// <summary>
    /// Runs the app's commands. A command URL is gardaria://&lt;command&gt;?name=value&amp;...
    /// with URL-encoded values; a push data action is the command string alone. Commands and
    /// parameters: logout; diagnostics; cleanupimages; shareimage (id, url, caption); saveimage
    /// (id, url); subscriptions (productId); pushregister; facebooknativeauth (next: a web app URL
    /// loaded with token=... or error=cancelled appended, or callback: a JavaScript function
    /// called with the token or null); launchbrowser (url).
    /// </summary>
    public class IncommingPushHandler : IIncommingPushHandler
    {
        public const string CommandScheme = "gardaria";
        public const string LogoutCommand = "logout";
        public const string DiagnosticsCommand = "diagnostics";
        public const string CleanUpImagesCommand = "cleanupimages";
        public const string ShareImageCommand = "shareimage";
        public const string SaveImageCommand = "saveimage";
        public const string SubscriptionsCommand = "subscriptions";
        public const string PushRegisterCommand = "pushregister";
        public const string FacebookNativeAuthCommand = "facebooknativeauth";
        public const string LaunchBrowserCommand = "launchbrowser";

        /// <summary>
        /// Matched ignoring case by ProcessTechnicalUrlAsync.
        /// </summary>
        private const string MailtoPrefix = "mailto:";

        /// <summary>
        /// Schemes the web view loads itself; any other scheme is technical.
        /// </summary>
        private static readonly string[] WebSchemes = { "http", "https", "about", "file", "data", "javascript", "blob" };

        private readonly ILogger _logger = LogManagerFactory.DefaultLogManager.GetLogger<IncommingPushHandler>();
        private readonly IFacebookLoginAdapter _facebookLoginAdapter;
        private readonly IConfigurationProvider _configProvider;
        private readonly ISystemSharingAdapter _systemSharingAdapter;
        /// <summary>
        /// Fixed after construction. Lookups scan it in order and take the first match, so command
        /// names must stay unique.
        /// </summary>
        private readonly IReadOnlyList<IDataPushHandlerRegistration> _registrations;

        public IncommingPushHandler(
            IUserAuthService userAuthService,
            IScreenNavigatorService screenNavigatorService,
            INetworkSharingService networkSharingService,
            IApiClient apiClient,
            IFacebookLoginAdapter facebookLoginAdapter,
            IWebBrowserAdapter webBrowserAdapter,
            IConfigurationProvider configProvider,
            ISystemSharingAdapter systemSharingAdapter)
        {
            // Only the services used outside the table are kept as fields; the other services live
            // on in the handler closures.
            _facebookLoginAdapter = facebookLoginAdapter;
            _configProvider = configProvider;
            _systemSharingAdapter = systemSharingAdapter;

            // GetGardaRiaCommandType reads the type from each entry and ProcessDataCommandAsync
            // runs its handler. Parameters are read by key inside each closure.
            _registrations = new IDataPushHandlerRegistration[]
            {
                new DataPushHandlerRegistration(LogoutCommand, GardaRiaCommandType.Logout,
                    Run(p => userAuthService.LogOutAsync(LogoutCause.UserLoggedOut))),
                new DataPushHandlerRegistration(DiagnosticsCommand, GardaRiaCommandType.Diagnostics,
                    Run(p => screenNavigatorService.NavigateAsync<DiagnosticScreen>())),
                new DataPushHandlerRegistration(CleanUpImagesCommand, GardaRiaCommandType.CleanUpImages,
                    Run(p => networkSharingService.DeleteDeviceImagesAsync())),
                new DataPushHandlerRegistration(ShareImageCommand, GardaRiaCommandType.ShareImage,
                    Run(p => networkSharingService.ShareImageAsync(GetId(p), p.GetValueOrDefault("url"), p.GetValueOrDefault("caption")))),
                new DataPushHandlerRegistration(SaveImageCommand, GardaRiaCommandType.SaveImage,
                    Run(p => networkSharingService.SaveImageAsync(GetId(p), p.GetValueOrDefault("url")))),
                new DataPushHandlerRegistration(SubscriptionsCommand, GardaRiaCommandType.Subscriptions,
                    Run(p => screenNavigatorService.NavigateAsync<SubscriptionPaymentPage, string>(p.GetValueOrDefault("productId")))),
                new DataPushHandlerRegistration(PushRegisterCommand, GardaRiaCommandType.PushRegister,
                    Run(p => apiClient.RegisterPushAsync())),
                new DataPushHandlerRegistration(FacebookNativeAuthCommand, GardaRiaCommandType.FacebookNativeAuth, FacebookNativeAuthAsync),
                new DataPushHandlerRegistration(LaunchBrowserCommand, GardaRiaCommandType.LaunchBrowser,
                    Run(p => webBrowserAdapter.OpenUrlAsync(p.GetValueOrDefault("url")))),
            };
        }

        /// <summary>
        /// A handler whose command leaves nothing for the web view to do.
        /// </summary>
        private static DataPushHandler Run(Func<Dictionary<string, string>, Task> action) => async parameters =>
        {
            // Any exception from the action propagates to ProcessDataCommandAsync, which logs it.
            await action(parameters);
            return default(PushHandlerCommandResult);
        };

        /// <summary>
        /// An id that is missing or is not a Guid becomes a new random Guid. For example, id=abc
        /// yields a different id on every call.
        /// </summary>
        private static Guid GetId(Dictionary<string, string> parameters)
            => Guid.TryParse(parameters.GetValueOrDefault("id"), out var id) ? id : Guid.NewGuid();

        /// <summary>
        /// Both URL entry points end here. The action must equal a registered command ignoring
        /// case, so Logout and LOGOUT both match logout. An unknown command is only logged, and a
        /// handler exception is logged and swallowed; both return the default result. Null
        /// parameters become an empty dictionary, so handlers always have one to read.
        /// </summary>
        public async Task<PushHandlerCommandResult> ProcessDataCommandAsync(string action, Dictionary<string, string> parameters = null)
        {
            var registration = _registrations.FirstOrDefault(r => string.Equals(r.Command, action, StringComparison.OrdinalIgnoreCase));
            if (registration == null)
            {
                _logger.Warn("Unknown command \"{0}\" is ignored", action);
                return default(PushHandlerCommandResult);
            }

            try
            {
                return await registration.Delegate(parameters ?? new Dictionary<string, string>());
            }
            catch (Exception e)
            {
                _logger.Error($"Command {registration.Command} failed", e);
                return default(PushHandlerCommandResult);
            }
        }

        /// <summary>
        /// The host is the command. Each query value has '+' turned into a space before unescaping,
        /// so caption=a+b%2B becomes "a b+"; a literal plus must be sent as %2B.
        /// </summary>
        public Task<PushHandlerCommandResult> ProcessDataCommandAsync(Uri actionUri)
        {
            var parameters = actionUri.DecodeQueryParameters()
                .ToDictionary(p => p.Key, p => Uri.UnescapeDataString(p.Value.Replace('+', ' ')));
            return ProcessDataCommandAsync(actionUri.Host, parameters);
        }

        public Task<PushHandlerCommandResult> ProcessGardaRiaCommandAsync(string url)
        {
            // The type check runs first, so new Uri below only receives strings that already
            // parsed as absolute command URLs naming a known command.
            if (GetGardaRiaCommandType(url) == GardaRiaCommandType.Unknown)
            {
                _logger.Warn("Not a command URL: {0}", url);
                return Task.FromResult(default(PushHandlerCommandResult));
            }

            return ProcessDataCommandAsync(new Uri(url));
        }

        public GardaRiaCommandType GetGardaRiaCommandType(string url)
        {
            if (!Uri.TryCreate(url, UriKind.Absolute, out var uri) || uri.Scheme != CommandScheme)
            {
                return GardaRiaCommandType.Unknown;
            }

            return _registrations.FirstOrDefault(r => r.Command == uri.Host)?.Type ?? GardaRiaCommandType.Unknown;
        }

        /// <summary>
        /// Handles mailto: through the system sharing adapter; its subject and body are unescaped,
        /// as the adapter escapes them back into a mailto URI. Command URLs and other schemes
        /// are not handled here.
        /// </summary>
        public async Task<bool> ProcessTechnicalUrlAsync(string url)
        {
            if (url == null || !url.StartsWith(MailtoPrefix, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            var parameters = url.ParseUrlParameters();
            // For mailto:x?subject=Hi%20there, the address is x, the text between the prefix and
            // the first '?'. The subject becomes "Hi there", and a missing body becomes an empty
            // string.
            var address = url.Substring(MailtoPrefix.Length).Split('?')[0];
            // The result is whatever the adapter reports.
            return await _systemSharingAdapter.ShareEmailAsync(Uri.UnescapeDataString(address),
                Uri.UnescapeDataString(parameters.GetValueOrDefault("subject") ?? string.Empty),
                Uri.UnescapeDataString(parameters.GetValueOrDefault("body") ?? string.Empty));
        }

        /// <summary>
        /// Unparseable or relative URLs are not technical. mailto:, tel: and gardaria: URLs are
        /// technical; https: ones are not.
        /// </summary>
        public bool IsTechnicalUrl(string url)
            => Uri.TryCreate(url, UriKind.Absolute, out var uri) && !WebSchemes.Contains(uri.Scheme);

        /// <summary>
        /// Signs in with the Facebook SDK; the token goes only to a next URL on the web domain or
        /// to a callback named like a JavaScript function.
        /// </summary>
        private async Task<PushHandlerCommandResult> FacebookNativeAuthAsync(Dictionary<string, string> parameters)
        {
            var next = parameters.GetValueOrDefault("next");
            var callback = parameters.GetValueOrDefault("callback");
            // Authority includes a non-default port, so next must match WebDomain exactly, port
            // included; only letter case is ignored.
            var toNextUrl = Uri.TryCreate(next, UriKind.Absolute, out var nextUri)
                && string.Equals(nextUri.Authority, _configProvider.WebDomain, StringComparison.OrdinalIgnoreCase);
            // A callback must look like a dotted identifier: app.onToken passes, while alert(1) or
            // a name with spaces fails. When next is valid, the callback is ignored.
            if (!toNextUrl && (callback == null || !Regex.IsMatch(callback, @"^[A-Za-z_$][\w$.]*$")))
            {
                _logger.Warn("FacebookNativeAuth needs a next URL on the web domain or a callback");
                return default(PushHandlerCommandResult);
            }

            // The adapter is logged out before every login.
            await _facebookLoginAdapter.LogOut();
            // A null login result and a null token both lead to the cancelled answer below.
            var token = (await _facebookLoginAdapter.LogInAsync(_configProvider.FacebookReadPermissions))?.TokenString;

            if (toNextUrl)
            {
                // The token is URL-escaped and appended after ? or &. For example, .../done gives
                // .../done?token=..., and .../done?x=1 gives .../done?x=1&token=....
                var answer = token == null ? "error=cancelled" : "token=" + Uri.EscapeDataString(token);
                return PushHandlerCommandResult.FromUrl(next + (next.Contains("?") ? "&" : "?") + answer);
            }

            // JSON serialization quotes and escapes the token or writes null, so the script reads
            // callback("..."); or callback(null);.
            return PushHandlerCommandResult.FromJavascript(
                new JavaScriptStringBuilder().Append($"{callback}({JsonConvert.SerializeObject(token)});").ToString());
        }
    }
}
