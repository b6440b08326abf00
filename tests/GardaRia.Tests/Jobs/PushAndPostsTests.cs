using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AndroidStandIn;
using Firebase.Messaging;
using GardaRia.Droid.Adapters.Firebase.Messaging;
using Xunit;

namespace GardaRia.Tests.Jobs
{
    /// <summary>
    /// J12-J14, J17-J22 and J24: push, overdue manual posts, posting them to Instagram and Facebook,
    /// and files shared with the app or saved from the web app.
    /// </summary>
    public class PushAndPostsTests
    {
        /// <summary>
        /// Network id that the tests pass in push data and open commands; the app shows it as the
        /// Facebook posts screen.
        /// </summary>
        private const string Face = "60000000-0000-0000-0000-000000000004";

        /// <summary>
        /// Uses sdk 32 when no device settings are given and signs in with g_pass1. The caller owns
        /// the returned session and must dispose it.
        /// </summary>
        private static AppSession SignedIn(string user, params string[] deviceSettings)
        {
            var app = new AppSession(deviceSettings.Length == 0 ? new[] { "sdk 32" } : deviceSettings);
            app.SignIn(user, "g_pass1");
            return app;
        }

        /// <summary>
        /// Runs read on the named account while holding AppSession.Store.Sync, so test-side reads
        /// and changes, such as marking a post posted, do not interleave with other code locking
        /// the same object.
        /// </summary>
        private static T Server<T>(string user, Func<GardaRiaServer.Account, T> read)
        {
            lock (AppSession.Store.Sync)
            {
                return read(AppSession.Store.FindByName(user));
            }
        }

        /// <summary>
        /// True only when every network of the first post with that caption is posted; First throws
        /// if no post has that caption.
        /// </summary>
        private static bool IsPosted(string user, string post) =>
            Server(user, a => a.Posts.First(p => p.Caption == post).Networks.All(n => n.IsPosted));

        private static string[] Gallery() =>
            Directory.Exists(Path.Combine(Phone.DataDir, "external", "Pictures", "GardaRia")) ? Directory.GetFiles(Path.Combine(Phone.DataDir, "external", "Pictures", "GardaRia")) : new string[0];

        /// <summary>
        /// On sdk 33 a fresh sign-in lands on the push screen. Enabling notifications must register
        /// Phone.PushToken with the account and move on to the manual posts.
        /// </summary>
        [Fact]
        public void PushScreen_Enable_RegistersTheKey()
        {
            using (var app = SignedIn("g_push", "sdk 33"))
            {
                Assert.StartsWith("== PushNotificationsScreen", app.Screen);

                Assert.StartsWith("== ManualPostsScreen", app.Do("tap Enable push notifications"));
                Assert.True(Server("g_push", a => a.PushKeys.ContainsKey(Phone.PushToken)));
            }
        }

        /// <summary>
        /// After POST_NOTIFICATIONS is denied, the screen offers the app's notification settings.
        /// Never ask again asks for confirmation, and once that is confirmed a restart goes
        /// straight to GardaRiaPage without the push screen.
        /// </summary>
        [Fact]
        public void PushScreen_Denied_OffersSettingsAndNeverAskAgain()
        {
            using (var app = SignedIn("g_share", "sdk 34"))
            {
                app.Do("device deny android.permission.POST_NOTIFICATIONS");
                Assert.Contains("button: Open settings", app.Do("tap Enable push notifications"));
                Assert.Contains("android.settings.APP_NOTIFICATION_SETTINGS", app.Do("tap Open settings"));
                Assert.Contains("dialog: Are you sure? | ", app.Do("tap Never ask again"));
                Assert.Contains("[Open Settings] [I'm Sure]", app.Screen);

                Assert.StartsWith("== GardaRiaPage", app.Do("press I'm Sure"));
                Assert.StartsWith("== GardaRiaPage", app.Do("restart"));
            }
        }

        /// <summary>
        /// Back leaves the overdue-posts screen, so the notification is what opens it. Two pushes
        /// are then delivered straight to AppFirebaseMessagingService, Face first and the other
        /// network second, and Wait blocks until each is handled. The plain "notification" command
        /// must then open the Instagram screen, which does not list G face.
        /// </summary>
        [Fact]
        public void PushMessage_NotificationOpensItsNetworksPosts()
        {
            using (var app = SignedIn("g_posts"))
            {
                app.Do("back");
                Assert.Contains("notification: Due | G face is due", app.Do($"push title=Due body=\"G face is due\" open=ManualPosts network={Face}"));

                Assert.StartsWith("== ManualPostsScreen \"Scheduled Facebook Posts\"", app.Do("notification Due"));

                foreach (var network in new[] { Face, "60000000-0000-0000-0000-000000000003" })
                {
                    Phone.DeliverPush(new AppFirebaseMessagingService(), new RemoteMessage(new Dictionary<string, string> { ["open"] = "ManualPosts", ["network"] = network },
                        new RemoteMessage.Notification("Posts", network))).Wait();
                }
                Assert.StartsWith("== ManualPostsScreen \"Scheduled Instagram Posts\"", app.Do("notification"));
                Assert.DoesNotContain("G face", app.Screen);
            }
        }

        /// <summary>
        /// Overdue posts set a badge of two and open ManualPostsScreen at sign-in, and a resume
        /// does not stack a second copy. Sharing data holds back only the next automatic opening:
        /// the resume after it stays on GardaRiaPage, and the one after that opens the posts again.
        /// </summary>
        [Fact]
        public void OverduePosts_SetTheBadgeAndOpenTheScreenOnce_UnlessDataWasShared()
        {
            using (var app = SignedIn("g_posts"))
            {
                Assert.StartsWith("== ManualPostsScreen \"Scheduled Instagram Posts\"   [GardaRiaPage > ManualPostsScreen]", app.Screen);
                Assert.Equal(2, Phone.BadgeCount);
                app.Do("pause");
                Assert.Contains("[GardaRiaPage > ManualPostsScreen]", app.Do("resume"));

                app.Do("back");
                app.Do("share text Hi");
                app.Do("pause");
                Assert.StartsWith("== GardaRiaPage", app.Do("resume"));
                app.Do("pause");
                Assert.StartsWith("== ManualPostsScreen", app.Do("resume"));
            }
        }

        /// <summary>
        /// Judged by their positions in the screen text, overdue posts come before the POST NOW
        /// heading and upcoming ones after it, and POST EARLY comes before the HISTORY of finished
        /// posts. Tapping the account name lists the other accounts, and Facebook's list holds only
        /// its own posts. After the server marks G face posted, a refresh and a one-second wait
        /// must bring a HISTORY section.
        /// </summary>
        [Fact]
        public void ManualPostsScreen_ShowsAccountsPostsAndHistory_AndRefreshes()
        {
            using (var app = SignedIn("g_posts"))
            {
                var screen = app.Screen;
                Assert.Contains("label: G Insta", screen);
                Assert.True(screen.IndexOf("G late") < screen.IndexOf("POST NOW") && screen.IndexOf("POST NOW") < screen.IndexOf("G soon"));
                Assert.True(screen.IndexOf("POST EARLY") < screen.IndexOf("HISTORY") && screen.IndexOf("HISTORY") < screen.IndexOf("G done"));

                Assert.Contains("label: G Face", app.Do("tap G Insta"));
                screen = app.Do("tap G Face");
                Assert.StartsWith("== ManualPostsScreen \"Scheduled Facebook Posts\"", screen);
                Assert.Contains("G face", screen);
                Assert.DoesNotContain("G soon", screen);

                Server("g_posts", a => a.Posts.First(p => p.Caption == "G face").Networks[0].IsPosted = true);
                app.Do("refresh");
                Assert.Contains("HISTORY", app.Do("wait 1"));
            }
        }

        /// <summary>
        /// Opening the posts screen through launch arguments while signed out reports the missing
        /// sign-in. After signing in g_share, who has no posts for that network, the screen says
        /// nothing is ready.
        /// </summary>
        [Fact]
        public void ManualPostsScreen_SignedOutOrWithoutPosts_SaysSo()
        {
            using (var app = new AppSession("sdk 32"))
            {
                Assert.Contains("You are not authenticated", app.Do($"open open=ManualPosts network={Face}"));

                app.Do("back");
                app.SignIn("g_share", "g_pass1");
                Assert.Contains("There are no items ready", app.Do($"open open=ManualPosts network={Face}"));
            }
        }

        [Fact]
        public void PostToInstagram_DownloadsCopiesSavesSharesAndMarksPosted()
        {
            using (var app = SignedIn("g_ig"))
            {
                Assert.Contains("Text will be copied to clipboard", app.Do("tap POST NOW"));
                var screen = app.Do("press OK");
                screen += app.Do("wait 1.5");

                Assert.Contains("started: Intent { act=android.intent.action.SEND typ=image/* flg=0x10000000 pkg=com.instagram.android extras=Bundle[{android.intent.extra.STREAM=content://media/", screen);
                Assert.Contains("HISTORY", screen);
                Assert.Equal("G one", Phone.ClipboardText);
                Assert.Single(Gallery());
                Assert.True(IsPosted("g_ig", "G one"));
            }
        }

        /// <summary>
        /// Without Instagram, the multi-post ends in a dialog that leads to Instagram's Play Store
        /// page. With the app and a two-second network delay, the download shows progress at 0B for
        /// image 1 of 2, and cancelling must start no share and raise no dialog. Do not Post from
        /// the second post's menu then removes G two from the server.
        /// </summary>
        [Fact]
        public void PostToInstagram_WithoutTheApp_CancelledOrNotToBePosted_PostsNothing()
        {
            using (var app = SignedIn("g_ig", "sdk 32", "without-app com.instagram.android"))
            {
                app.Do("tap POST MULTI NOW");
                Assert.Contains("dialog: No Instagram app installed", app.Do("press OK"));
                Assert.Contains("market://details?id=com.instagram.android", app.Do("press Go to Play Store"));

                app.Do("device with-app com.instagram.android");
                app.Do("device network-delay 2000");
                var screen = app.Do("tap POST MULTI NOW");
                Assert.Contains("label: Image 1 of 2", screen);
                Assert.Contains("label: Downloading 0B", screen);
                screen = app.Do("tap Cancel");
                screen += app.Do("wait 2");
                Assert.DoesNotContain("started:", screen);
                Assert.DoesNotContain("dialog:", screen);

                app.Do("device network-delay 0");
                Assert.Contains("menu: [Post Now] [Do not Post]", app.Do("menu 2"));
                Assert.DoesNotContain("G two", app.Do("tap Do not Post"));
                Assert.False(Server("g_ig", a => a.Posts.Any(p => p.Caption == "G two")));
            }
        }

        /// <summary>
        /// Facebook gets the image through the app's own file provider rather than the media store,
        /// with the caption on the clipboard. The next post, a link, goes as text/plain with the
        /// link as extra text, and both posts end up posted.
        /// </summary>
        [Fact]
        public void PostToFacebook_SharesTheImageOrTheLink()
        {
            using (var app = SignedIn("g_fb", "sdk 32", "without-app com.facebook.katana"))
            {
                app.Do("tap POST NOW");
                Assert.Contains("dialog: No Facebook app installed", app.Do("press OK"));
                app.Do("press Cancel");

                app.Do("device with-app com.facebook.katana");
                var screen = app.Do("tap POST NOW") + app.Do("wait 1.5");
                Assert.Contains("act=android.intent.action.SEND typ=image/* flg=0x10000000 pkg=com.facebook.katana extras=Bundle[{android.intent.extra.STREAM=content://com.gardaria.fileprovider/", screen);
                Assert.Equal("G pic", Phone.ClipboardText);

                screen = app.Do("tap POST NOW") + app.Do("wait 1.5");
                Assert.Contains("act=android.intent.action.SEND typ=text/plain pkg=com.facebook.katana extras=Bundle[{android.intent.extra.TEXT=https://example.org/g}]", screen);
                Assert.True(IsPosted("g_fb", "G pic") && IsPosted("g_fb", "G link"));
            }
        }

        /// <summary>
        /// Swiping to cancel all posts below or above a row asks first and names how many will go;
        /// Dismiss keeps them all. The last swipe, from the first row, ends with no dialog: the
        /// screen returns to GardaRiaPage and the server holds no posts.
        /// </summary>
        [Fact]
        public void DoNotPost_AllBelowAllAboveAndOne_ConfirmsSeveral()
        {
            using (var app = SignedIn("g_cancel"))
            {
                Assert.Contains("dialog: Do not post? | 3 posts to be cancelled | [Dismiss] [Do not post]", app.Do("swipe 2 below"));
                Assert.Contains("G cancel 1", app.Do("press Dismiss"));

                Assert.Contains("3 posts to be cancelled", app.Do("swipe 3 above"));
                var screen = app.Do("press Do not post");
                Assert.DoesNotContain("G cancel 2", screen);
                Assert.Contains("G cancel 3", screen);

                Assert.StartsWith("== GardaRiaPage", app.Do("swipe 1 below"));
                Assert.Equal(0, Server("g_cancel", a => a.Posts.Count));
            }
        }

        /// <summary>
        /// Shared text opens the web app's scheduler and reaches window.receiveSharedData with null
        /// file fields. A shared image is uploaded first, and the one-second network delay keeps
        /// the upload label visible. After 2.5 seconds the web app gets the upload's server URL and
        /// its PNG type, and the store holds a 67-byte upload.
        /// </summary>
        [Fact]
        public void SharedData_IsUploadedAndHandedToTheWebApp()
        {
            using (var app = SignedIn("g_share"))
            {
                var screen = app.Do("share text Hello there");
                Assert.Contains($"web: http://{AppSession.Domain}/Post/Scheduler", screen);
                Assert.Contains("window.receiveSharedData({\"text\":\"Hello there\",\"url\":null,\"file\":null,\"mimeType\":null})", screen);

                app.Do("device network-delay 1000");
                Assert.Contains("label: Uploading the shared file", app.Do("share image " + Path.Combine(AppContext.BaseDirectory, "Jobs", "g-photo.png")));
                screen = app.Do("wait 2.5");
                Assert.Contains($"\"file\":\"http://{AppSession.Domain}/uploads/", screen);
                Assert.Contains("\"mimeType\":\"image/png\"", screen);
                Assert.Contains(AppSession.Store.Uploads.Values, u => u.Bytes?.Length == 67);
            }
        }

        /// <summary>
        /// Signed out there is no GardaRiaPage, so shared text leaves the intro showing and is only
        /// reported in the log.
        /// </summary>
        [Fact]
        public void SharedData_SignedOut_IsDropped()
        {
            using (var app = new AppSession())
            {
                Assert.StartsWith("== IntroScreen", app.Do("share text Hello"));
                Assert.Contains("Cannot find a GardaRiaPage instance to send shared data!", File.ReadAllText(app.Host.LogcatPath));
            }
        }

        /// <summary>
        /// The web app's library commands drive the gallery: Save adds one image, Share sends an
        /// image with its caption on the clipboard, and Clean up images empties the folder again.
        /// </summary>
        [Fact]
        public void LibraryCommands_SaveShareAndCleanUpImages()
        {
            using (var app = SignedIn("g_share"))
            {
                app.Do("link Library");
                app.Do("link Save");
                Assert.Single(Gallery());

                Assert.Contains("started: Intent { act=android.intent.action.SEND typ=image/*", app.Do("link Share"));
                Assert.Equal("G shared", Phone.ClipboardText);

                app.Do("link Clean up images");
                Assert.Empty(Gallery());
            }
        }
    }
}
