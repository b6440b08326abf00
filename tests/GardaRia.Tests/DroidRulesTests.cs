using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using Android.Content;
using AndroidStandIn;
using Firebase.Messaging;
using GardaRia.Droid.Adapters;
using GardaRia.Droid.Adapters.Firebase.Messaging;
using GardaRia.Droid.Adapters.Sharing;
using GardaRia.Droid.Models.IAP;
using GardaRia.Models.API;
using GardaRia.Models.IAP;
using GardaRia.Models.Sharing;
using ModernHttpClient;
using Xunit;

namespace GardaRia.Tests
{
    /// <summary>
    /// The Android head's own rules, through its classes on the Android stand-in: push message
    /// keys, store periods, the share intent's action and type, and the error texts.
    /// </summary>
    public class DroidRulesTests
    {
        /// <summary>
        /// Turns "k=v;k2=v2" into the message's data, splitting each pair at its first '=' so
        /// "title=" gives an empty value. It pairs the data with a notification whose title, body
        /// and tag are nTitle, nBody and nTag. An empty string gives no data at all, and a pair
        /// without '=' fails on p[1].
        /// </summary>
        private static RemoteMessage Push(string data, string sound = null) =>
            new RemoteMessage(data.Split(';', StringSplitOptions.RemoveEmptyEntries).Select(p => p.Split('=', 2)).ToDictionary(p => p[0], p => p[1]),
                new RemoteMessage.Notification("nTitle", "nBody", "nTag", sound));

        [Theory]
        [InlineData("postImageUrl=a;imageUrl=b", "a")]
        [InlineData("imageUrl=b", "b")]
        [InlineData("title=t", null)]
        public void Push_ImageUrlPrefersThePostImage(string data, string url)
        {
            var message = Push(data);

            Assert.Equal((url != null, url), (message.HasImageUrl(), message.GetImageUrl()));
        }

        /// <summary>
        /// The second row shows that a data key with an empty value still wins over the
        /// notification (the title becomes ""), while a number that does not parse gives null
        /// rather than an error.
        /// </summary>
        [Theory]
        [InlineData("title=T;body=B;tag=x;number=3", "T", "B", "x", 3)]
        [InlineData("title=;number=many", "", "nBody", "nTag", null)]
        [InlineData("", "nTitle", "nBody", "nTag", null)]
        public void Push_DataKeysOverrideTheNotification(string data, string title, string body, string tag, int? number)
        {
            var message = Push(data);

            Assert.Equal((title, body, tag, number), (message.GetTitle(), message.GetBody(), message.GetTag(), message.GetNumberCount()));
            // Two messages built from the same data must give the same notification id, so the id
            // is repeatable for equal input.
            Assert.Equal(Push(data).GetNotificationId(), message.GetNotificationId());
        }

        /// <summary>
        /// A sound key decides on its own: "default" turns sound on though the notification has
        /// none, and an empty value turns it off though the notification asks for default; only
        /// without the key does the notification's sound count.
        /// </summary>
        [Theory]
        [InlineData("sound=default", null, true)]
        [InlineData("sound=", "default", false)]
        [InlineData("", "default", true)]
        [InlineData("", null, false)]
        public void Push_SoundKeyWhenPresentElseTheNotificationDecides(string data, string notificationSound, bool sound)
        {
            Assert.Equal(sound, Push(data, notificationSound).HasSound());
        }

        /// <summary>
        /// P12M has four characters and so falls back to one month, like null, rather than being
        /// read as twelve months.
        /// </summary>
        [Theory]
        [InlineData("P1M", 1, ProductPeriodUnit.Month)]
        [InlineData("P3D", 3, ProductPeriodUnit.Day)]
        [InlineData("P1W", 1, ProductPeriodUnit.Week)]
        [InlineData("P1Y", 1, ProductPeriodUnit.Year)]
        [InlineData("P12M", 1, ProductPeriodUnit.Month)]
        [InlineData(null, 1, ProductPeriodUnit.Month)]
        public void SubscriptionPeriod_ReadsThreeCharacterPeriodsElseOneMonth(string period, long units, ProductPeriodUnit unit)
        {
            var parsed = new SubscriptionProductPeriod(period);

            Assert.Equal((units, unit), (parsed.NumberOfUnits, parsed.Unit));
        }

        [Theory]
        [InlineData(new[] { SharingAttachmentType.Jpeg }, Intent.ActionSend, "image/*")]
        [InlineData(new[] { SharingAttachmentType.Mp4 }, Intent.ActionSend, "video/*")]
        [InlineData(new[] { SharingAttachmentType.Mp4, SharingAttachmentType.Png }, Intent.ActionSendMultiple, "image/*")]
        [InlineData(null, Intent.ActionSend, "text/plain")]
        public void ShareIntent_OneFileGoesByItsKindSeveralAsImages(SharingAttachmentType[] files, string action, string type)
        {
            var activity = new Android.App.Activity();
            var builder = ShareIntentBuilder.WithActivity(activity);

            (files == null ? builder.WithText("caption") : builder.WithLocalImages(files.Select((t, i) => new LocalImagePath($"/tmp/{i}", t)).ToList())).Launch();

            // Phone.StartedActivities may hold other starts, so the test takes the last one whose
            // From is this activity.
            var shared = Phone.StartedActivities.Last(s => s.From == activity).Target;
            Assert.Equal((action, type), (shared.Action, shared.Type));
        }

        /// <summary>
        /// Java's IOException, a captive network and HttpRequestException all count as connection
        /// problems, System.IO.IOException is read as a full disk, and any other exception shows
        /// its own message.
        /// </summary>
        public static TheoryData<Exception, string> Errors => new TheoryData<Exception, string>
        {
            { new Java.IO.IOException("reset"), "Internet connection" },
            { new CaptiveNetworkException(new Uri("http://a.test"), new Uri("http://b.test")), "Internet connection" },
            { new HttpRequestException("refused"), "Internet connection" },
            { new GardariaAlbumException("locked"), "device albums" },
            { new IOException("Disk full"), "no enough storage" },
            { new InvalidOperationException("boom"), "Unexpected error occured: boom" },
        };

        [Theory]
        [MemberData(nameof(Errors))]
        public void ErrorMessages_TellNetworkAlbumDiskFullAndOther(Exception error, string text)
        {
            // Assert.Contains matches a substring, so only the deciding part of each text is
            // pinned.
            Assert.Contains(text, new ErrorMessageFactory().GetErrorMessage(error));
        }
    }
}
