/*
 * Drives the app end to end through AppSession and checks where the web app, logging out, launch
 * options and shortcuts lead. Each Do call takes a text command and returns the resulting screen
 * as text. Each test opens its own session on SDK 32 and disposes it at the end. Assertions also
 * read state the app leaves on the phone through shared static objects (Phone,
 * CookieManager.Instance, AppSession.Store), not only the screen text. Most tests use the server
 * at AppSession.Domain; the restart test starts and stops its own server on a free domain with its
 * own data file.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Android.Webkit;
using AndroidStandIn;
using GardaRiaServer;
using Microsoft.AspNetCore.Builder;
using Xunit;

namespace GardaRia.Tests.Jobs
{
    /// <summary>
    /// J10, J11, J15, J16, J31: the web app, logging out, the intents MainActivity routes, the home-screen shortcuts
    /// and links opened in the browser.
    /// </summary>
    public class WebAppTests
    {
        /// <summary>
        /// Network id given as the network= launch option, which the tests expect to open that
        /// network's manual posts screen.
        /// </summary>
        private const string Network = "f0000000-0000-0000-0000-000000000001";

        [Fact]
        public void WebApp_DetectsALoginInItsOwnForm_AndOffersHomeOffTheDomain()
        {
            using (var app = new AppSession("sdk 32"))
            {
                // Restarting into ManualPosts while signed out; going back then lands on the web
                // app, which reports no sign-in.
                app.Do("restart open=ManualPosts network=" + Network);
                Assert.Contains("Not signed in.", app.Do("back"));
                app.Do("link Log in");
                // A sign-in through the web page's own form, not the app's sign-in screen, must
                // still be detected: the cookie then holds both the app marker and a token, and
                // the four shortcuts are added.
                Assert.Contains("Signed in as f_user.", app.Do("submit username=f_user password=f_pass1"));
                Assert.Matches("mobileapp=1.0.1; tkn=\\w+", CookieManager.Instance.GetCookie($"http://{AppSession.Domain}/"));
                Assert.Equal(4, Phone.Shortcuts.Count);

                // The same server reached by IP instead of localhost counts as off the domain, so
                // the page gets a button back home.
                var offDomain = AppSession.Domain.Replace("localhost", "127.0.0.1");
                Assert.Contains("button: Go back to GardaRia", app.Do($"link http://{offDomain}/TrialInfo"));
                // Tapping the button removes it and loads the domain root.
                Assert.DoesNotContain("Go back to GardaRia", app.Do("tap Go back to GardaRia"));
                Assert.Contains($"web: http://{AppSession.Domain}/ ", app.Screen);
            }
        }

        [Fact]
        public void LogOut_ByTheWebPageItsCommandOrAPush_ShowsTheIntroAndClearsTheApp()
        {
            using (var app = new AppSession("sdk 32"))
            {
                var pushKeys = AppSession.Store.FindByName("f_late").PushKeys;

                // Three logout routes run in turn on one session; each pass signs in again first,
                // so every route starts from the same signed-in state.
                foreach (var logout in new[] { "link Log out", "link Log out of the app", "push action=logout" })
                {
                    Assert.Contains("badge: 1", app.SignIn("f_late", "f_pass1"));
                    Assert.NotEmpty(pushKeys);
                    app.Do("back");
                    // Every route must end on the intro screen with the badge at zero, no
                    // shortcuts and no domain cookie.
                    Assert.StartsWith("== IntroScreen", app.Do(logout));
                    Assert.Contains("badge: 0", app.Screen);
                    Assert.Empty(Phone.Shortcuts);
                    Assert.Null(CookieManager.Instance.GetCookie($"http://{AppSession.Domain}/"));
                    // Unregistering push finishes later than the screen change, so the keys are
                    // polled for up to five seconds instead of being asserted at once.
                    Assert.True(Phone.RunUntil(() => pushKeys.Count == 0, TimeSpan.FromSeconds(5)), "push is still registered");
                }
            }
        }

        /// <summary>
        /// J7's and J10's error states with Try Again, J7's text without a trial and J11's logout on a 401, against a
        /// server of the test's own that is down at first and later restarts, forgetting its sessions.
        /// </summary>
        [Fact]
        public void AServerDownThenRestarted_ShowsTheErrorStates_ThenA401LogsOut()
        {
            // No trial days and a single account, so the sign-up text and the known sessions
            // depend only on this file.
            var data = Path.GetTempFileName();
            File.WriteAllText(data, "{ \"TrialDays\": 0, \"Accounts\": [ { \"Username\": \"f_solo\", \"Password\": \"f_pass1\" } ] }");
            var domain = AppSession.FreeDomain();
            // StartAsync runs on the thread pool and is awaited through Result; each call builds a
            // new server on the same domain from the same file.
            WebApplication Serve() => Task.Run(() => ServerProgram.StartAsync("http://" + domain, data)).Result;

            using (var app = new AppSession(domain, new[] { "sdk 32" }))
            {
                // Nothing is listening yet, so Sign up shows the connection error.
                Assert.Contains("Cannot connect to GardaRia. Please check your Internet connection", app.Do("tap Sign up"));
                var server = Serve();
                Assert.Contains("Create a GardaRia account!", app.Do("tap Try Again"));
                app.Do("back");
                app.SignIn("f_solo", "f_pass1");
                Task.Run(() => server.StopAsync()).Wait();
                Assert.Contains("label: Cannot connect to GardaRia", app.Do("link Networks"));
                server = Serve();
                // The restarted server does not know the old token, so Try Again ends on the Login
                // page.
                Assert.Contains($"web: http://{domain}/Login ", app.Do("tap Try Again"));
                app.Do("pause");
                // Resuming makes a call with the unknown token, and its 401 sends the app to the
                // intro screen.
                Assert.StartsWith("== IntroScreen", app.Do("resume"));

                // The logout unregisters push with the dropped token too: one more 401 and logout to wait for.
                app.Do("wait 1");
                // Stopped before the session is disposed, after the extra logout has had its
                // second to finish.
                Task.Run(() => server.StopAsync()).Wait();
            }

            File.Delete(data);
        }

        [Fact]
        public void LaunchOptionsAndNewIntents_OpenTheirPagesOrTheBrowser()
        {
            using (var app = new AppSession("sdk 32"))
            {
                var web = "http://" + AppSession.Domain;
                app.SignIn("f_user", "f_pass1");
                Assert.Contains($"web: {web}/Help ", app.Do($"open openUrl={web}/Help"));
                var offDomain = "http://" + AppSession.Domain.Replace("localhost", "127.0.0.1");
                // An off-domain openUrl is not followed: the page stays on /Help.
                Assert.Contains($"web: {web}/Help ", app.Do($"open openUrl={offDomain}/TrialInfo"));
                // A bare path is resolved against the domain.
                Assert.Contains($"web: {web}/Help ", app.Do("open openUrl=Help"));
                // Browser-bound links leave as an intent whose dat= field is the URL.
                Assert.Contains($"dat={web}/TrialInfo", app.Do("link Trial information in the browser"));
                Assert.Contains("label: F Instagram", app.Do("open open=manualposts network=" + Network));
                app.Do("back");
                Assert.Contains($"dat={web}/Terms", app.Do($"open openBrowser={web}/Terms"));
                Assert.Contains($"web: {web}/Library ", app.Do($"restart openUrl={web}/Library"));
                // On a cold start an off-domain openUrl falls back to the domain root instead.
                Assert.Contains($"web: {web}/ ", app.Do($"restart openUrl={offDomain}/Library"));
                // The bracketed path shows the ManualPosts screen pushed over the web page.
                Assert.Contains("[GardaRiaPage > ManualPostsScreen]", app.Do("restart open=ManualPosts network=" + Network));
            }
        }

        [Fact]
        public void ShortcutsAndSharedData_ReachTheWebApp()
        {
            using (var app = new AppSession("sdk 32"))
            {
                app.SignIn("f_user", "f_pass1");
                Assert.Contains($"web: http://{AppSession.Domain}/TextClips ", app.Do("shortcut Text Clips"));
                // A shared URL reaches the page as JSON with text null and the URL filled in.
                Assert.Contains("{\"text\":null,\"url\":\"https://example.org/f\",", app.Do("share url https://example.org/f"));
            }
        }
    }
}
