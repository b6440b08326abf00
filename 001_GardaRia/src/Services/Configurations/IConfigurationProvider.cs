using System;
using System.Collections.Generic;
using MetroLog;
using GardaRia.Models.API;

namespace GardaRia.Services.Configurations
{
    /// <summary>
    /// Values are read from the items given to SetSource.
    /// </summary>
    public interface IConfigurationProvider
    {
        void SetSource(IEnumerable<UserConfigurationItemModel> source);

        string UserId { get; }

        int DeviceType { get; }

        string TknCookieName { get; }
        /// <summary>
        /// "https", or "http" for a server without TLS such as one on this machine; used with
        /// ApiDomain and WebDomain.
        /// </summary>
        string Scheme { get; }
        string ApiDomain { get; }
        string ApiVersion { get; }
        string WebDomain { get; }

        string TermsOfServiceUrl { get; }
        string PrivacyPolicyUrl { get; }
        string TrialInfoUrl { get; }

        /// <summary>
        /// Entries outside the min to max range are not written.
        /// </summary>
        LogLevel LogLevelMin { get; }
        LogLevel LogLevelMax { get; }
        bool IsLoggingEnabled { get; }

        /// <summary>
        /// Two timeout levels, a shorter one and a longer one, for requests.
        /// </summary>
        TimeSpan HttpShorterTimeout { get; }
        TimeSpan HttpLongerTimeout { get; }

        string[] FacebookReadPermissions { get; }
        string[] FacebookPublishPermissions { get; }
        bool ClearFacebookCookiesOnLogout { get; }

        /// <summary>
        /// Store product ids to request.
        /// </summary>
        string[] ProductsIds { get; }
        bool UseCollectionView { get; }

        /// <summary>
        /// Address that support emails are sent to.
        /// </summary>
        string SupportEmail { get; }
    }
}
