using System.Threading.Tasks;
using GardaRia.Adapters;
using GardaRia.Adapters.Sharing;
using GardaRia.Services.Analytics;
using GardaRia.Services.Configurations;
using MetroLog;

namespace GardaRia.Services
{
    /// <summary>
    /// Support email to the configured address, and one store review prompt once the app has been
    /// opened often enough. Keeps the skip flag in memory, so it must be a singleton.
    /// </summary>
    public class AppFeedbackService : IAppFeedbackService
    {
        /// <summary>
        /// Opens counted before the review prompt is shown.
        /// </summary>
        private const int OpensBeforeReview = 10;

        private readonly ILogger _logger = LogManagerFactory.DefaultLogManager.GetLogger<AppFeedbackService>();
        private readonly ISystemSharingAdapter _systemSharingAdapter;
        private readonly ISettingsAdapter _settingsAdapter;
        private readonly IAppStoreAdapter _appStoreAdapter;
        private readonly IConfigurationProvider _configProvider;
        private readonly IAppInfoAdapter _appInfoAdapter;
        private readonly IAnalyticsService _analyticsService;
        private bool _skipNextReview;

        public AppFeedbackService(
            ISystemSharingAdapter systemSharingAdapter,
            ISettingsAdapter settingsAdapter,
            IAppStoreAdapter appStoreAdapter,
            IConfigurationProvider configProvider,
            IAppInfoAdapter appInfoAdapter,
            IAnalyticsService analyticsService)
        {
            _systemSharingAdapter = systemSharingAdapter;
            _settingsAdapter = settingsAdapter;
            _appStoreAdapter = appStoreAdapter;
            _configProvider = configProvider;
            _appInfoAdapter = appInfoAdapter;
            _analyticsService = analyticsService;
        }

        /// <summary>
        /// The body carries the support ID shown in error dialogs; the sharing adapter escapes
        /// subject and body into the mailto URI.
        /// </summary>
        public Task<bool> SendSupportEmail()
        {
            _analyticsService.ContactSupport();

            var body = $"App version: {_appInfoAdapter.Version} ({_appInfoAdapter.VersionCode})\nSupport ID: {_settingsAdapter.SessionCode}\n\n";
            return _systemSharingAdapter.ShareEmailAsync(_configProvider.SupportEmail,
                "GardaRia Support", body);
        }

        public void DoNotAskForReviewNextTime() => _skipNextReview = true;

        public async Task AskForReviewIfAppropriateAsync()
        {
            if (_skipNextReview)
            {
                _skipNextReview = false;
                return;
            }

            if (_settingsAdapter.UserWasAskedForReview || _settingsAdapter.AppOpenedCount < OpensBeforeReview)
            {
                return;
            }

            _logger.Info($"Asking for a review after {_settingsAdapter.AppOpenedCount} opens");
            _settingsAdapter.UserWasAskedForReview = await _appStoreAdapter.RequestAppReviewAsync();
        }
    }
}
