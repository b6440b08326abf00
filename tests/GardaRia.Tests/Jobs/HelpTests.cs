using System;
using System.IO;
using System.Linq;
using Android.BillingClient.Api;
using AndroidStandIn;
using GardaRiaServer;
using Xunit;

namespace GardaRia.Tests.Jobs
{
    /// <summary>
    /// J25-J27, J29, J30, J32: the subscription page, diagnostics, the update screen, the support email, the
    /// review prompt, and analytics, crash collection and logs.
    /// </summary>
    public class HelpTests
    {
        /// <summary>
        /// A second server, which asks for a newer app than the phone has.
        /// </summary>
        private static readonly Lazy<string> OutdatingServer = new Lazy<string>(() =>
        {
            // Lazy starts this server only on first use, and every later test reuses its domain.
            // It serves the same AppSession.ServerData as the main server and passes "9.0" to
            // StartAsync, and GetResult blocks until that call finishes.
            var domain = AppSession.FreeDomain();
            ServerProgram.StartAsync("http://" + domain, AppSession.ServerData, "9.0").GetAwaiter().GetResult();
            return domain;
        });

        /// <summary>
        /// Signs in, opens Help, then follows the named link, returning only the last screen; the
        /// session must be at a point where SignIn can run.
        /// </summary>
        private static string OpenFromHelp(AppSession app, string user, string link)
        {
            app.SignIn(user, "h_pass1");
            app.Do("link Help");
            return app.Do("link " + link);
        }

        /// <summary>
        /// Builds a Google Play purchase of gardaria.monthly in the purchased state, with the token
        /// also forming the order id (token "x" gives "GPA.x"). The token is pasted into the JSON
        /// unescaped, so it must not hold quotes or backslashes.
        /// </summary>
        private static Purchase PurchaseWith(string token) =>
            new Purchase($"{{\"orderId\":\"GPA.{token}\",\"productId\":\"gardaria.monthly\",\"purchaseState\":1,\"purchaseToken\":\"{token}\"}}", "signature");

        /// <summary>
        /// Billing starts off, so the page shows the payment refusal; after "device billing on",
        /// Try Again shows the $4.99 monthly price. No BillingNextPurchase is set, so Subscribe
        /// leaves the user on the page owning nothing, and restore finds nothing.
        /// </summary>
        [Fact]
        public void Subscription_UnpaidUser_BuysAndRestoresNothing()
        {
            using (var app = new AppSession("sdk 32", "product gardaria.monthly $4.99", "billing off"))
            {
                Assert.Contains("Your Google Play account is not allowed to make payments.", OpenFromHelp(app, "h_user", "Subscription"));

                app.Do("device billing on");
                Assert.Contains("$4.99/mo", app.Do("tap Try Again"));
                Assert.Contains("button: Subscribe", app.Do("tap Subscribe"));
                Assert.Empty(Phone.BillingOwnedPurchases);
                Assert.Contains("GardaRia cannot find any existing subscription", app.Do("tap Restore Existing Subscription"));
            }
        }

        /// <summary>
        /// The server refuses unknown-token and accepts paid-token, so only the second purchase
        /// starts the subscription and ends acknowledged. Going back and reopening the page gives
        /// the second try a fresh screen.
        /// </summary>
        [Fact]
        public void Subscription_OnlyAPurchaseTheServerKnowsIsValidated()
        {
            using (var app = new AppSession("sdk 32", "product gardaria.monthly $4.99"))
            {
                OpenFromHelp(app, "h_buyer", "Subscription");
                Phone.BillingNextPurchase = PurchaseWith("unknown-token");
                Assert.Contains("cannot validate your purchase: The purchase could not be validated.", app.Do("tap Subscribe"));

                app.Do("back");
                app.Do("link Subscription");
                Phone.BillingNextPurchase = PurchaseWith("paid-token");
                Assert.Contains("Your subscription started successfully!", app.Do("tap Subscribe"));
                Assert.True(Phone.BillingOwnedPurchases.Single(p => p.PurchaseToken == "paid-token").IsAcknowledged);
                Assert.Contains("Subscribed.", app.Do("tap Open GardaRia"));
            }
        }

        /// <summary>
        /// Waiting two seconds lets every check finish: the title must read All passed or Failed
        /// with a count, and no row may still show " . . . ". Tapping the app row opens its storage
        /// dialog, whose Open Google Play button starts the store page.
        /// </summary>
        [Fact]
        public void Diagnostics_RunEveryCheck_AndAFailedOneOffersItsFix()
        {
            using (var app = new AppSession("sdk 32"))
            {
                OpenFromHelp(app, "h_user", "Diagnostics");
                var screen = app.Do("wait 2");

                Assert.Matches("== DiagnosticScreen \"(All passed|Failed: \\d+)\"", screen);
                Assert.DoesNotContain(" . . . ", screen);
                Assert.Contains("dialog: Storage diagnostics", app.Do("tap GardaRia App"));
                Assert.Contains("started: Intent { act=android.intent.action.VIEW dat=market://details?id=com.gardaria", app.Do("press Open Google Play"));
            }
        }

        /// <summary>
        /// The session runs against OutdatingServer, so the update screen comes first. Remind me
        /// later lets the user in, but only until the next resume; after that, Login lands on
        /// AppErrorScreen and offers the Play Store.
        /// </summary>
        [Fact]
        public void OutdatedApp_ShowsTheUpdateScreen_UntilRemindedLaterTillTheNextResume()
        {
            using (var app = new AppSession(OutdatingServer.Value, new[] { "sdk 32" }))
            {
                Assert.Contains("The GardaRia App needs to be updated", app.Screen);
                app.Do("tap Remind me later");

                Assert.StartsWith("== LoginScreen", app.SignIn("h_user", "h_pass1"));
                app.Do("pause");
                app.Do("resume");
                Assert.Contains("[IntroScreen > LoginScreen > AppErrorScreen]", app.Do("tap Login"));
                Assert.Contains("started: Intent { act=android.intent.action.VIEW dat=market://details?id=com.gardaria", app.Do("tap Open Play Store"));
            }
        }

        /// <summary>
        /// The support mail carries the subject and an app version line, URL-encoded in the mailto
        /// link, and the tap is logged as a contact_support analytics event.
        /// </summary>
        [Fact]
        public void ContactSupport_ComposesAnEmailToSupport()
        {
            using (var app = new AppSession("sdk 32"))
            {
                OpenFromHelp(app, "h_user", "Subscription");

                Assert.Contains("started: Intent { act=android.intent.action.VIEW dat=mailto:support@localhost?subject=GardaRia%20Support&body=App%20version%3A%201.0",
                    app.Do("tap Contact Support"));
                Assert.Contains(Phone.AnalyticsEvents, e => e.Name == "contact_support");
            }
        }

        /// <summary>
        /// The session's start and eight resumes give nine opens without a prompt. The tenth open,
        /// a restart with open=Home, still shows none, and the restart after it, with only other=1,
        /// starts the store page.
        /// </summary>
        [Fact]
        public void ReviewPrompt_AfterTenOpens_NotAfterALaunchWithOptions()
        {
            using (var app = new AppSession("sdk 32"))
            {
                for (var opens = 1; opens < 9; opens++)
                {
                    app.Do("pause");
                    Assert.DoesNotContain("market://", app.Do("resume"));
                }

                Assert.DoesNotContain("market://", app.Do("restart open=Home"));
                Assert.Contains("started: Intent { act=android.intent.action.VIEW dat=market://details?id=com.gardaria", app.Do("restart other=1"));
            }
        }

        /// <summary>
        /// Crash collection is off until sign-in and off again after logout. Sign-in logs app_open
        /// and a manual login event, and the log file must hold INFO lines but no DEBUG ones, which
        /// matches the configured levels.
        /// </summary>
        [Fact]
        public void Telemetry_FollowsTheTrackingState_AndTheConfiguredLogLevels()
        {
            using (var app = new AppSession("sdk 32"))
            {
                Assert.False(Phone.CrashlyticsCollectionEnabled);
                app.SignIn("h_user", "h_pass1");

                Assert.True(Phone.CrashlyticsCollectionEnabled);
                Assert.Contains(Phone.AnalyticsEvents, e => e.Name == "app_open");
                Assert.Contains(Phone.AnalyticsEvents, e => e.Name == "login" && e.Parameters?.GetString("method") == "manual");

                var log = File.ReadAllLines(app.Host.LogcatPath);
                Assert.Contains(log, l => l.Contains("|INFO|"));
                Assert.DoesNotContain(log, l => l.Contains("|DEBUG|"));

                app.Do("link Log out of the app");
                Assert.False(Phone.CrashlyticsCollectionEnabled);
            }
        }
    }
}
