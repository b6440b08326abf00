/*
 * Holds app settings as name-to-text pairs and converts them to typed values on every read. Each
 * incoming item, from the bundled file or from SetSource, is first checked against a table of
 * known names and a test for each name, so stored values always parse. The typed getters therefore
 * fall back to their defaults only when a name is absent. The settings dictionary is replaced
 * whole on each change and is never edited once it is in use.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using GardaRia.Models.API;
using MetroLog;
using Newtonsoft.Json;

namespace GardaRia.Services.Configurations
{
    /// <summary>
    /// Starts from the settings file shipped with the app (Name/Value items, as in the server's
    /// Config). SetSource lays items over the current values and SetSource(null) returns to the
    /// file's values. An unknown name or a value that does not parse is skipped, so the previous
    /// value stays.
    /// </summary>
    public class ConfigurationProvider : IConfigurationProvider
    {
        private readonly ILogger _logger = LogManagerFactory.DefaultLogManager.GetLogger<ConfigurationProvider>();

        /// <summary>
        /// These tests used by Checks only decide whether a value is kept. The getters below parse
        /// the text again on each read.
        /// </summary>
        private static readonly Func<string, bool> AnyText = v => true;
        private static readonly Func<string, bool> NonEmpty = v => !string.IsNullOrWhiteSpace(v);
        private static readonly Func<string, bool> AbsoluteUrl = v => Uri.TryCreate(v, UriKind.Absolute, out _);
        private static readonly Func<string, bool> IsBoolean = v => bool.TryParse(v, out _);
        private static readonly Func<string, bool> IsLevel = v => Enum.TryParse<LogLevel>(v, true, out _);
        /// <summary>
        /// A timeout must parse with the invariant culture and be longer than zero: "00:00:30"
        /// passes and "00:00:00" fails.
        /// </summary>
        private static readonly Func<string, bool> IsTimeout = v => TimeSpan.TryParse(v, CultureInfo.InvariantCulture, out var t) && t > TimeSpan.Zero;

        /// <summary>
        /// Every name this provider knows, with the check its value must pass.
        /// </summary>
        private static readonly Dictionary<string, Func<string, bool>> Checks = new Dictionary<string, Func<string, bool>>(StringComparer.OrdinalIgnoreCase)
        {
            [nameof(UserId)] = AnyText,
            [nameof(DeviceType)] = v => int.TryParse(v, NumberStyles.Integer, CultureInfo.InvariantCulture, out _),
            [nameof(TknCookieName)] = NonEmpty,
            [nameof(Scheme)] = v => v == "http" || v == "https",
            [nameof(ApiDomain)] = NonEmpty,
            [nameof(ApiVersion)] = NonEmpty,
            [nameof(WebDomain)] = NonEmpty,
            [nameof(TermsOfServiceUrl)] = AbsoluteUrl,
            [nameof(PrivacyPolicyUrl)] = AbsoluteUrl,
            [nameof(TrialInfoUrl)] = AbsoluteUrl,
            [nameof(LogLevelMin)] = IsLevel,
            [nameof(LogLevelMax)] = IsLevel,
            [nameof(IsLoggingEnabled)] = IsBoolean,
            [nameof(HttpShorterTimeout)] = IsTimeout,
            [nameof(HttpLongerTimeout)] = IsTimeout,
            [nameof(FacebookReadPermissions)] = AnyText,
            [nameof(FacebookPublishPermissions)] = AnyText,
            [nameof(ClearFacebookCookiesOnLogout)] = IsBoolean,
            [nameof(ProductsIds)] = AnyText,
            [nameof(UseCollectionView)] = IsBoolean,
            [nameof(SupportEmail)] = v => v != null && v.Contains("@"),
        };

        /// <summary>
        /// Kept apart so that SetSource(null) can return to the file's values. It is never written
        /// after the constructor, because SetSource always merges into a copy.
        /// </summary>
        private readonly Dictionary<string, string> _fileValues;
        /// <summary>
        /// Replaced whole by SetSource, and volatile so that a thread reading a property sees the
        /// latest dictionary.
        /// </summary>
        private volatile Dictionary<string, string> _values;

        /// <summary>
        /// Reads the whole settings stream, a JSON array of Name/Value items; the caller disposes it.
        /// </summary>
        public ConfigurationProvider(Stream settings)
        {
            // A JSON null gives a null list, which Merge treats as empty. Items that fail their
            // check are dropped here too, so a bad value in the file leaves that name absent and
            // its getter uses its default.
            var items = JsonConvert.DeserializeObject<List<UserConfigurationItemModel>>(new StreamReader(settings).ReadToEnd());
            _fileValues = Merge(new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase), items);
            _values = _fileValues;
        }

        /// <summary>
        /// Items merge into a copy of the current values, not of the file's, so successive calls
        /// build on each other: setting Scheme in one call and ApiDomain in the next keeps both.
        /// </summary>
        public void SetSource(IEnumerable<UserConfigurationItemModel> source)
        {
            // The current dictionary is never changed in place, so readers on other threads see
            // either the old or the new values.
            _values = source == null
                ? _fileValues
                : Merge(new Dictionary<string, string>(_values, StringComparer.OrdinalIgnoreCase), source);
        }

        private Dictionary<string, string> Merge(Dictionary<string, string> values, IEnumerable<UserConfigurationItemModel> items)
        {
            // A null list adds nothing. Items apply in order, so when a name appears twice the
            // last value that passes wins. Names match ignoring case, so "scheme" replaces
            // "Scheme".
            foreach (var item in items ?? Enumerable.Empty<UserConfigurationItemModel>())
            {
                if (item?.Name == null || !Checks.TryGetValue(item.Name, out var check))
                {
                    _logger.Debug("Unknown configuration item {0} is ignored", item?.Name);
                }
                else if (!check(item.Value))
                {
                    _logger.Warn("Configuration item {0} has a bad value \"{1}\", keeping the previous one", item.Name, item.Value);
                }
                else
                {
                    values[item.Name] = item.Value;
                }
            }

            return values;
        }

        /// <summary>
        /// A name that was never set gives null, and the typed getters below turn that null into
        /// their defaults.
        /// </summary>
        private string Get(string name) => _values.TryGetValue(name, out var value) ? value : null;

        /// <summary>
        /// An absent name reads as false, which covers IsLoggingEnabled,
        /// ClearFacebookCookiesOnLogout and UseCollectionView.
        /// </summary>
        private bool GetBool(string name) => bool.TryParse(Get(name), out var value) && value;

        /// <summary>
        /// Stored values have already passed IsTimeout, so the 100-second default applies only when
        /// the name is absent.
        /// </summary>
        private TimeSpan GetTimeout(string name) =>
            TimeSpan.TryParse(Get(name), CultureInfo.InvariantCulture, out var value) ? value : TimeSpan.FromSeconds(100);

        private LogLevel GetLevel(string name, LogLevel fallback) =>
            Enum.TryParse<LogLevel>(Get(name), true, out var value) ? value : fallback;

        /// <summary>
        /// Splits on commas, drops empty entries and trims each one: "a, b,,c" gives a, b and c. An
        /// absent name gives an empty array.
        /// </summary>
        private string[] GetList(string name) =>
            (Get(name) ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim()).ToArray();

        /// <summary>
        /// The named URL, or the given page of the web app when the settings do not name one.
        /// </summary>
        private string GetUrl(string name, string webPage) => Get(name) ?? $"{Scheme}://{WebDomain}/{webPage}";

        public string UserId => Get(nameof(UserId));

        /// <summary>
        /// Stored values have passed the integer check, so 0 appears only when the name is absent
        /// or the value is really 0.
        /// </summary>
        public int DeviceType => int.TryParse(Get(nameof(DeviceType)), NumberStyles.Integer, CultureInfo.InvariantCulture, out var value) ? value : 0;

        public string TknCookieName => Get(nameof(TknCookieName));

        /// <summary>
        /// The check allows only exactly "http" or "https", so "HTTPS" is rejected and the previous
        /// value or this https default remains.
        /// </summary>
        public string Scheme => Get(nameof(Scheme)) ?? "https";

        public string ApiDomain => Get(nameof(ApiDomain));

        public string ApiVersion => Get(nameof(ApiVersion));

        public string WebDomain => Get(nameof(WebDomain));

        /// <summary>
        /// With no TermsOfServiceUrl set, the result is built from Scheme, "://", WebDomain, "/"
        /// and "Terms", with Scheme falling back to "https" when it is absent too.
        /// </summary>
        public string TermsOfServiceUrl => GetUrl(nameof(TermsOfServiceUrl), "Terms");

        public string PrivacyPolicyUrl => GetUrl(nameof(PrivacyPolicyUrl), "Privacy");

        public string TrialInfoUrl => GetUrl(nameof(TrialInfoUrl), "TrialInfo");

        /// <summary>
        /// Without settings the range runs from Trace to Fatal, so no level is excluded by default.
        /// </summary>
        public LogLevel LogLevelMin => GetLevel(nameof(LogLevelMin), LogLevel.Trace);

        public LogLevel LogLevelMax => GetLevel(nameof(LogLevelMax), LogLevel.Fatal);

        public bool IsLoggingEnabled => GetBool(nameof(IsLoggingEnabled));

        public TimeSpan HttpShorterTimeout => GetTimeout(nameof(HttpShorterTimeout));

        public TimeSpan HttpLongerTimeout => GetTimeout(nameof(HttpLongerTimeout));

        public string[] FacebookReadPermissions => GetList(nameof(FacebookReadPermissions));

        public string[] FacebookPublishPermissions => GetList(nameof(FacebookPublishPermissions));

        public bool ClearFacebookCookiesOnLogout => GetBool(nameof(ClearFacebookCookiesOnLogout));

        public string[] ProductsIds => GetList(nameof(ProductsIds));

        public bool UseCollectionView => GetBool(nameof(UseCollectionView));

        /// <summary>
        /// Holds any text containing an @, since that is all the check requires. An absent name
        /// gives null.
        /// </summary>
        public string SupportEmail => Get(nameof(SupportEmail));
    }
}
