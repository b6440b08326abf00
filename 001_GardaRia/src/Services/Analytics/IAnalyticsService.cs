/*
 * Records analytics events: app launch with its options, screen and web page visits, image sharing
 * and saving, posting, cancelling and snoozing by post id and network, each login and
 * account-creation method, logout and support contact.
 */
using System;
using System.Collections.Generic;
using GardaRia.Models.API;

namespace GardaRia.Services.Analytics
{
    public interface IAnalyticsService
    {

        void AppOpen(Dictionary<string, string> launchOptions);
        void OpenManualPostsScreen();
        void OpenWebPage(string url, string httpMethod);
        void ImageSystemShare(string url);
        void ImageSystemSave(string url);

        void Post(Guid id, NetworkType type);
        void CancelPost(Guid id, NetworkType type);
        void SnoozePost(Guid id, NetworkType type);

        void LoginManual();
        void LoginFacebook();
        void LoginApple();

        void AccountCreatedManual();
        void AccountCreatedFacebook();
        void AccountCreatedApple();

        void Logout();
        void ContactSupport();
    }
}
