/*
 * Turns app actions into analytics events, each made of an event name from AnalyticsEvents plus an
 * optional parameter dictionary, and passes them straight to the injected adapter's Log. Nothing
 * is buffered or returned. Login and account-creation events each use one event name and differ
 * only in a "method" parameter. URL events run the URL through NormalizeForAnalytics first, and
 * when that gives null or empty they log an error but still send the event. An extension method
 * maps an ApiAuthCause to the matching login or account-created call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GardaRia.Adapters;
using GardaRia.Helpers;
using GardaRia.Models.API;
using GardaRia.Services.Authorization;
using MetroLog;

namespace GardaRia.Services.Analytics
{

    public sealed class AnalyticsService : IAnalyticsService
    {
        private readonly IAnalyticsAdapter _analyticsAdapter;
        private readonly ILogger _logger = LogManagerFactory.DefaultLogManager.GetLogger<AnalyticsService>();

        public AnalyticsService(IAnalyticsAdapter analyticsAdapter)
        {
            _analyticsAdapter = analyticsAdapter;
        }

        public void AppOpen(Dictionary<string, string> launchOptions)
        {
            // Copies the launch options into the object-valued dictionary the adapter takes. Null
            // options stay null, so the event is logged with no parameters.
            var parameters = launchOptions?.ToDictionary(item => item.Key, item => (object) item.Value);
            _analyticsAdapter.Log(AnalyticsEvents.AppOpen, parameters);
        }

        public void LoginManual()
        {
            var parameters = new Dictionary<string, object>();
            // All three login methods send the same event name, so this "method" value (manual,
            // facebook or apple) is the only thing that tells them apart.
            parameters.Add("method", "manual");
            _analyticsAdapter.Log(AnalyticsEvents.Login,parameters);
        }
        
        public void LoginFacebook()
        {
            var parameters = new Dictionary<string, object>();
            parameters.Add("method", "facebook");
            _analyticsAdapter.Log(AnalyticsEvents.Login,parameters);
        }
        
        public void LoginApple()
        {
            var parameters = new Dictionary<string, object>();
            parameters.Add("method", "apple");
            _analyticsAdapter.Log(AnalyticsEvents.Login,parameters);
        }

        public void AccountCreatedManual()
        {
            var parameters = new Dictionary<string, object>();
            parameters.Add("method", "manual");
            _analyticsAdapter.Log(AnalyticsEvents.AccountCreated,parameters);
        }

        public void AccountCreatedFacebook()
        {
            var parameters = new Dictionary<string, object>();
            parameters.Add("method", "facebook");
            _analyticsAdapter.Log(AnalyticsEvents.AccountCreated,parameters);
        }

        public void AccountCreatedApple()
        {
            var parameters = new Dictionary<string, object>();
            parameters.Add("method", "apple");
            _analyticsAdapter.Log(AnalyticsEvents.AccountCreated,parameters);
        }

        public void Logout()
        {
            // Parameterless events pass null rather than an empty dictionary.
            _analyticsAdapter.Log(AnalyticsEvents.Logout, null);
        }

        public void OpenWebPage(string url, string httpMethod)
        {
            // A null url short-circuits to null here and then takes the error branch below.
            var normalizedUrl = url?.NormalizeForAnalytics();

            if (string.IsNullOrEmpty(normalizedUrl))
            {
                _logger.Error($"Cannot normalize url {url} to use it in Analytics");
            }            
            
            // The event is still sent after a failed normalization, in which case "url" carries
            // null or an empty string.
            var parameters = new Dictionary<string, object>
            {
                {"url", normalizedUrl},
                {"method", httpMethod}
            };
            _analyticsAdapter.Log(AnalyticsEvents.OpenWebPage, parameters);
        }

        public void OpenManualPostsScreen()
        {
            _analyticsAdapter.Log(AnalyticsEvents.OpenManualPostsScreen, null);
        }

        public void ImageSystemShare(string url)
        {
            // Uses the same normalization and failure handling as OpenWebPage.
            var normalizedUrl = url?.NormalizeForAnalytics();

            if (string.IsNullOrEmpty(normalizedUrl))
            {
                _logger.Error($"Cannot normalize url {url} to use it in Analytics");
            }
            
            var parameters = new Dictionary<string, object>
            {
                {"url", normalizedUrl}
            };
            _analyticsAdapter.Log(AnalyticsEvents.ImageSystemShare, parameters);
        }

        public void ImageSystemSave(string url)
        {
            var normalizedUrl = url?.NormalizeForAnalytics();

            if (string.IsNullOrEmpty(normalizedUrl))
            {
                _logger.Error($"Cannot normalize url {url} to use it in Analytics");
            }

            var parameters = new Dictionary<string, object>
            {
                {"url", normalizedUrl}
            };
            _analyticsAdapter.Log(AnalyticsEvents.ImageSystemSave, parameters);
        }

        public void Post(Guid id, NetworkType type)
        {
            // The Guid goes out in its default string form: 32 hex digits separated by hyphens.
            var parameters = new Dictionary<string, object>
            {
                {"id", id.ToString()}
            };
            // A network type with no entry in AnalyticsEvents.Post throws KeyNotFoundException
            // here, before anything is logged.
            _analyticsAdapter.Log(AnalyticsEvents.Post[type], parameters);
        }

        public void CancelPost(Guid id, NetworkType type)
        {
            var parameters = new Dictionary<string, object>
            {
	            {"id", id.ToString()}
            };
            _analyticsAdapter.Log(AnalyticsEvents.Cancel[type], parameters);
		}

        public void SnoozePost(Guid id, NetworkType type)
        {
            var parameters = new Dictionary<string, object>
            {
	            {"id", id.ToString()}
            };
            _analyticsAdapter.Log(AnalyticsEvents.Snooze[type], parameters);
		}


        public void ContactSupport()
        {
            _analyticsAdapter.Log(AnalyticsEvents.ContactSupport, null);
        }
    }

	public static class AnalyticsServiceExtensions
	{
		public static void LogApiAuthEvent(this IAnalyticsService service, ApiAuthCause cause)
		{
			// An ApiAuthCause value without a matching case falls through the switch and logs
			// nothing.
			switch (cause)
			{
				case ApiAuthCause.LoginManual:
					service.LoginManual();
					break;
				
				case ApiAuthCause.LoginFacebook:
					service.LoginFacebook();
					break;
				
				case ApiAuthCause.LoginApple:
					service.LoginApple();
					break;
				
				case ApiAuthCause.AccountCreatedManual:
					service.AccountCreatedManual();
					break;
				
				case ApiAuthCause.AccountCreatedFacebook:
					service.AccountCreatedFacebook();
					break;
				
				case ApiAuthCause.AccountCreatedApple:
					service.AccountCreatedApple();
					break;
			}
		}	
	}
}
