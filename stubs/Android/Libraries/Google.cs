// Stands in for the Google bindings: Xamarin.Firebase (Messaging, Analytics, Crashlytics), Xamarin.GooglePlayServices
// (Android.Gms.Common availability, Android.Gms.Tasks) and Xamarin.Android.Google.BillingClient. Firebase gives
// the phone's push token and records analytics and Crashlytics; billing answers as for an unpaid user: it
// connects (unless the phone has no billing), owns nothing, sells what the phone sells, and a purchase is
// cancelled unless a test gave one.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.Json;
using Android.App;
using Android.Content;
using Android.OS;
using AndroidStandIn;
using Tasks = System.Threading.Tasks;

namespace Firebase
{
    public sealed class FirebaseApp : Java.Lang.Object
    {
        public static FirebaseApp InitializeApp(Context context) => new FirebaseApp();
    }
}

namespace Firebase.Analytics
{
    public sealed class FirebaseAnalytics : Java.Lang.Object
    {
        public static FirebaseAnalytics GetInstance(Context context) => new FirebaseAnalytics();

        /// <summary>Records the event in Phone.AnalyticsEvents.</summary>
        public void LogEvent(string name, Bundle @params)
        {
            lock (Phone.AnalyticsList)
            {
                Phone.AnalyticsList.Add((name, @params == null ? null : new Bundle(@params)));
            }
        }
    }
}

namespace Firebase.Crashlytics
{
    /// <summary>Keeps the collection-enabled state; log lines and recorded exceptions are dropped.</summary>
    public class FirebaseCrashlytics : Java.Lang.Object
    {
        public static FirebaseCrashlytics Instance { get; } = new FirebaseCrashlytics();

        public virtual void SetCrashlyticsCollectionEnabled(bool enabled) => Phone.CrashlyticsCollectionEnabled = enabled;
        public void Log(string message) { }
        public void RecordException(Java.Lang.Throwable throwable) { }
    }
}

namespace Firebase.Messaging
{
    public class FirebaseMessaging : Java.Lang.Object
    {
        public static FirebaseMessaging Instance { get; } = new FirebaseMessaging();

        /// <summary>Completes with Phone.PushToken (a Java.Lang.String).</summary>
        public Android.Gms.Tasks.Task GetToken() => new Android.Gms.Tasks.Task(new Java.Lang.String(Phone.PushToken));

        /// <summary>
        /// These tasks complete at once with a true Boolean in this stub, while Firebase's
        /// subscribe and unsubscribe tasks carry no result value.
        /// </summary>
        public Android.Gms.Tasks.Task SubscribeToTopic(string topic) => new Android.Gms.Tasks.Task(new Java.Lang.Boolean(true));
        public Android.Gms.Tasks.Task UnsubscribeFromTopic(string topic) => new Android.Gms.Tasks.Task(new Java.Lang.Boolean(true));
    }

    public class FirebaseMessagingService : Service
    {
        public virtual void OnMessageReceived(RemoteMessage message) { }
        public virtual void OnNewToken(string token) { }
    }

    public sealed class RemoteMessage : Java.Lang.Object
    {
        private readonly Notification _notification;

        /// <summary>A message as FCM delivers it: data pairs, plus the notification part of a notification message
        /// (a stand-in constructor, for the phone program).</summary>
        public RemoteMessage(IDictionary<string, string> data, Notification notification = null, string from = "/topics/stand-in")
        {
            Data = new Dictionary<string, string>(data ?? new Dictionary<string, string>());
            _notification = notification;
            From = from;
        }

        public IDictionary<string, string> Data { get; }
        public string From { get; }

        public Notification GetNotification() => _notification;
        public override string ToString() => "RemoteMessage{" + string.Join(", ", Data.Select(p => p.Key + "=" + p.Value)) + "}";

        public class Notification : Java.Lang.Object
        {
            public Notification(string title, string body, string tag = null, string sound = null) => (Title, Body, Tag, Sound) = (title, body, tag, sound);

            public string Title { get; }
            public string Body { get; }
            public string Tag { get; }
            public string Sound { get; }
        }
    }
}

namespace Android.Gms.Common
{
    public sealed class ConnectionResult : Java.Lang.Object
    {
        public const int Success = 0;
        public const int ServiceMissing = 1;
        public const int ServiceVersionUpdateRequired = 2;
        public const int ServiceDisabled = 3;
        public const int ServiceInvalid = 9;
        public const int ServiceUpdating = 18;
    }

    public class GoogleApiAvailability : Java.Lang.Object
    {
        public static GoogleApiAvailability Instance { get; } = new GoogleApiAvailability();

        public virtual int IsGooglePlayServicesAvailable(Context context) => Phone.PlayServicesStatus;
        public bool IsUserResolvableError(int errorCode) => new[] { ConnectionResult.ServiceMissing, ConnectionResult.ServiceVersionUpdateRequired, ConnectionResult.ServiceDisabled, ConnectionResult.ServiceInvalid }.Contains(errorCode);
    }
}

namespace Android.Gms.Tasks
{
    /// <summary>A completed Play services task; it can be awaited and gives a Java.Lang.Object.</summary>
    public class Task : Java.Lang.Object
    {
        internal Task(Java.Lang.Object result) => Result = result;

        public Java.Lang.Object Result { get; }

        public TaskAwaiter<Java.Lang.Object> GetAwaiter() => System.Threading.Tasks.Task.FromResult(Result).GetAwaiter();
    }
}

namespace Android.Gms.Extensions
{
    public static class TasksExtensions
    {
        public static System.Threading.Tasks.Task<TResult> AsAsync<TResult>(this Gms.Tasks.Task task) where TResult : Java.Lang.Object => System.Threading.Tasks.Task.FromResult((TResult)task.Result);
    }
}

namespace Android.BillingClient.Api
{
    public enum BillingResponseCode
    {
        ServiceDisconnected = -1, Ok = 0, UserCancelled = 1, BillingUnavailable = 3, Error = 6, ItemAlreadyOwned = 7, ItemNotOwned = 8
    }

    public enum PurchaseState
    {
        UnspecifiedState = 0, Purchased = 1, Pending = 2
    }

    public class BillingResult : Java.Lang.Object
    {
        internal BillingResult(BillingResponseCode code) => ResponseCode = code;

        public BillingResponseCode ResponseCode { get; }
        /// <summary>
        /// This is always empty here, whereas Play Billing fills it with a reason when an answer
        /// fails.
        /// </summary>
        public string DebugMessage => string.Empty;
    }

    public interface IPurchasesUpdatedListener
    {
        void OnPurchasesUpdated(BillingResult result, IList<Purchase> purchases);
    }

    /// <summary>Reads Play Billing's JSON, whose fields the derived classes name.</summary>
    public abstract class BillingJson : Java.Lang.Object
    {
        private readonly JsonElement _json;

        protected BillingJson(string json)
        {
            OriginalJson = json;
            _json = JsonDocument.Parse(json).RootElement;
        }

        public string OriginalJson { get; }

        protected string Text(string name) => _json.TryGetProperty(name, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() : null;
        protected long Number(string name) => _json.TryGetProperty(name, out var v) && v.ValueKind == JsonValueKind.Number ? v.GetInt64() : 0;
        protected bool Flag(string name) => _json.TryGetProperty(name, out var v) && v.ValueKind == JsonValueKind.True;
        protected IList<string> Texts(string name) => _json.TryGetProperty(name, out var v) && v.ValueKind == JsonValueKind.Array ? v.EnumerateArray().Select(i => i.GetString()).ToList() : null;
    }

    /// <summary>A product, from its JSON: productId, type, price, title, description, subscriptionPeriod,
    /// freeTrialPeriod, introductoryPrice, introductoryPriceAmountMicros, introductoryPricePeriod, introductoryPriceCycles.</summary>
    public class SkuDetails : BillingJson
    {
        public SkuDetails(string jsonSkuDetails) : base(jsonSkuDetails) { }

        public string Sku => Text("productId");
        public string Type => Text("type");
        public string Price => Text("price");
        public string Title => Text("title");
        public string Description => Text("description");
        public string SubscriptionPeriod => Text("subscriptionPeriod");
        public string FreeTrialPeriod => Text("freeTrialPeriod");
        public string IntroductoryPrice => Text("introductoryPrice");
        public long IntroductoryPriceAmountMicros => Number("introductoryPriceAmountMicros");
        public string IntroductoryPricePeriod => Text("introductoryPricePeriod");
        public int IntroductoryPriceCycles => (int)Number("introductoryPriceCycles");
    }

    /// <summary>A purchase, from its JSON: orderId, productIds (or productId), purchaseTime, purchaseState
    /// (4 = pending, else purchased), purchaseToken, acknowledged.</summary>
    public class Purchase : BillingJson
    {
        public Purchase(string jsonPurchaseInfo, string signature) : base(jsonPurchaseInfo)
        {
            Signature = signature;
            IsAcknowledged = Flag("acknowledged");
        }

        public string Signature { get; }
        public string OrderId => Text("orderId");
        public string PurchaseToken => Text("purchaseToken");
        public long PurchaseTime => Number("purchaseTime");
        public bool IsAcknowledged { get; internal set; }
        public PurchaseState PurchaseState => Number("purchaseState") == 4 ? PurchaseState.Pending : PurchaseState.Purchased;
        public IList<string> Skus => Texts("productIds") ?? new[] { Text("productId") }.Where(s => s != null).ToList();
    }

    public class QuerySkuDetailsResult : Java.Lang.Object
    {
        internal QuerySkuDetailsResult(BillingResult result, IList<SkuDetails> skuDetails) => (Result, SkuDetails) = (result, skuDetails);

        public BillingResult Result { get; }
        public IList<SkuDetails> SkuDetails { get; }
    }

    public class QueryPurchasesResult : Java.Lang.Object
    {
        internal QueryPurchasesResult(BillingResult result, IList<Purchase> purchases) => (Result, Purchases) = (result, purchases);

        public BillingResult Result { get; }
        public IList<Purchase> Purchases { get; }
    }

    public class SkuDetailsParams : Java.Lang.Object
    {
        internal IList<string> Skus = new List<string>();
        internal string SkuType;

        public static Builder NewBuilder() => new Builder();

        /// <summary>
        /// The builder is itself the params object, so Build returns the same instance and a later
        /// setter call changes params already built; Play Billing's Build makes a separate object.
        /// </summary>
        public class Builder : SkuDetailsParams
        {
            public Builder SetSkusList(IList<string> skusList) => this.With(b => b.Skus = skusList);
            public Builder SetType(string type) => this.With(b => b.SkuType = type);
            public SkuDetailsParams Build() => this;
        }
    }

    public class BillingFlowParams : Java.Lang.Object
    {
        public static Builder NewBuilder() => new Builder();

        public class Builder : BillingFlowParams
        {
            /// <summary>
            /// The product and account id are ignored in this stub: LaunchBillingFlow answers with
            /// Phone.BillingNextPurchase, whatever was asked for.
            /// </summary>
            public Builder SetSkuDetails(SkuDetails skuDetails) => this;
            public Builder SetObfuscatedAccountId(string obfuscatedAccountId) => this;
            public BillingFlowParams Build() => this;
        }
    }

    public class AcknowledgePurchaseParams : Java.Lang.Object
    {
        internal string PurchaseToken;

        public static Builder NewBuilder() => new Builder();

        public class Builder : AcknowledgePurchaseParams
        {
            public Builder SetPurchaseToken(string purchaseToken) => this.With(b => b.PurchaseToken = purchaseToken);
            public AcknowledgePurchaseParams Build() => this;
        }
    }

    /// <summary>Answers from Phone.BillingProducts, Phone.BillingOwnedPurchases and Phone.BillingNextPurchase.</summary>
    public class BillingClient : Java.Lang.Object
    {
        private readonly IPurchasesUpdatedListener _listener;

        private BillingClient(IPurchasesUpdatedListener listener) => _listener = listener;

        public bool IsReady { get; private set; }

        public static Builder NewBuilder(Context context) => new Builder();

        /// <summary>
        /// onDisconnected is never called here and the connection never drops, so IsReady keeps its
        /// value until the next call.
        /// </summary>
        public Tasks.Task<BillingResult> StartConnectionAsync(Action onDisconnected = null)
        {
            IsReady = Phone.BillingAvailable;
            return Tasks.Task.FromResult(new BillingResult(IsReady ? BillingResponseCode.Ok : BillingResponseCode.BillingUnavailable));
        }

        public Tasks.Task<QuerySkuDetailsResult> QuerySkuDetailsAsync(SkuDetailsParams @params) =>
            Tasks.Task.FromResult(new QuerySkuDetailsResult(Answer(BillingResponseCode.Ok), Phone.BillingProducts.Where(p => @params.Skus.Contains(p.Sku) && (@params.SkuType ?? p.Type) == p.Type).ToList()));

        /// <summary>A purchase of a product the phone does not sell counts as of the asked type.</summary>
        public Tasks.Task<QueryPurchasesResult> QueryPurchasesAsync(string skuType) =>
            Tasks.Task.FromResult(new QueryPurchasesResult(Answer(BillingResponseCode.Ok), Phone.BillingOwnedPurchases.Where(p => p.Skus.Any(s => (Phone.BillingProducts.FirstOrDefault(b => b.Sku == s)?.Type ?? skuType) == skuType)).ToList()));

        /// <summary>Launches the flow and answers the purchases listener on the main thread: with the purchase a test
        /// gave (which the user then owns), else as cancelled by the user.</summary>
        public BillingResult LaunchBillingFlow(Activity activity, BillingFlowParams @params)
        {
            var purchase = IsReady ? Phone.BillingNextPurchase : null;
            Phone.BillingNextPurchase = IsReady ? null : Phone.BillingNextPurchase;

            if (purchase != null)
            {
                Phone.BillingOwnedPurchases.Add(purchase);
            }

            MainThread.Post(() => _listener.OnPurchasesUpdated(Answer(purchase == null ? BillingResponseCode.UserCancelled : BillingResponseCode.Ok), purchase == null ? null : new List<Purchase> { purchase }));
            return Answer(BillingResponseCode.Ok);
        }

        public Tasks.Task<BillingResult> AcknowledgePurchaseAsync(AcknowledgePurchaseParams @params)
        {
            var purchase = Phone.BillingOwnedPurchases.FirstOrDefault(p => p.PurchaseToken == @params.PurchaseToken);

            if (purchase != null)
            {
                purchase.IsAcknowledged = true;
            }

            return Tasks.Task.FromResult(Answer(purchase == null ? BillingResponseCode.ItemNotOwned : BillingResponseCode.Ok));
        }

        private BillingResult Answer(BillingResponseCode code) => new BillingResult(IsReady ? code : BillingResponseCode.ServiceDisconnected);

        public static class SkuType
        {
            public const string Subs = "subs";
        }

        public class Builder : Java.Lang.Object
        {
            private IPurchasesUpdatedListener _listener;

            public Builder SetListener(IPurchasesUpdatedListener listener)
            {
                _listener = listener;
                return this;
            }

            /// <summary>
            /// This does nothing in this stub, and Build does not require it, whereas Play
            /// Billing's Build throws when pending purchases were not enabled.
            /// </summary>
            public Builder EnablePendingPurchases() => this;
            /// <summary>
            /// This throws a .NET ArgumentException here, where Play Billing throws Java's
            /// IllegalArgumentException.
            /// </summary>
            public BillingClient Build() => new BillingClient(_listener ?? throw new ArgumentException("Please provide a valid listener for purchases updates."));
        }
    }
}
