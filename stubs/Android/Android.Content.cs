// Stands in for Mono.Android's Android.Content, .PM and .Res: Context with its system services, Intent keeping
// action, type, data, flags, package, component and extras, the clipboard, the package manager that knows which
// apps the phone has, resources, the assets GardaRia.Droid copies beside the program (Assets/) and the dynamic
// home-screen shortcuts.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using AndroidStandIn;

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public const string ClipboardService = "clipboard";
        public const string NotificationService = "notification";
        public const string ConnectivityService = "connectivity";

        private static readonly Java.Lang.Object[] Services =
        {
            ClipboardManager.Instance, NotificationManager.Instance, Net.ConnectivityManager.Instance, ShortcutManager.Instance, Views.Autofill.AutofillManager.Instance
        };

        public virtual Context ApplicationContext => Application.Context;
        public virtual string PackageName => Phone.PackageName;
        public virtual ContentResolver ContentResolver => ContentResolver.Instance;
        public virtual PackageManager PackageManager => PackageManager.Instance;
        public virtual Resources Resources => Resources.Instance;
        public virtual Resources.Theme Theme => Resources.AppTheme;
        public virtual Java.IO.File CacheDir => Phone.DeviceDir("cache");
        public virtual Java.IO.File FilesDir => Phone.DeviceDir("files");
        public virtual AssetManager Assets => AssetManager.Instance;
        public string GetString(int resId) => Resources.GetString(resId);
        /// <summary>
        /// Any id gives a new empty drawable here. Android loads the drawable resource and throws
        /// Resources.NotFoundException for an unknown id.
        /// </summary>
        public Graphics.Drawables.Drawable GetDrawable(int id) => new Graphics.Drawables.Drawable();
        /// <summary>
        /// The color is made from the id itself, with the low 24 bits made opaque: id 0x7F060012
        /// gives 0xFF060012. Android returns the value of the color resource instead.
        /// </summary>
        public int GetColor(int id) => unchecked((int)0xFF000000) | (id & 0xFFFFFF);
        public Java.Lang.Object GetSystemService(Java.Lang.Class serviceClass) => Services.FirstOrDefault(serviceClass.Type.IsInstanceOfType);

        /// <summary>
        /// Only these three names give a service here, and every other name gives null, including
        /// names Android serves, such as the shortcut and autofill services that the Class overload
        /// above finds.
        /// </summary>
        public virtual Java.Lang.Object GetSystemService(string name) =>
            name == ClipboardService ? ClipboardManager.Instance : name == NotificationService ? NotificationManager.Instance : name == ConnectivityService ? Net.ConnectivityManager.Instance : (Java.Lang.Object)null;

        /// <summary>Records the intent as started (nothing runs). Outside an activity it needs NewTask, as on Android.</summary>
        public virtual void StartActivity(Intent intent)
        {
            if (!intent.Flags.HasFlag(ActivityFlags.NewTask))
            {
                throw new Util.AndroidRuntimeException("Calling startActivity() from outside of an Activity context requires the FLAG_ACTIVITY_NEW_TASK flag.");
            }

            Phone.RecordStart(this, intent, null);
        }
    }

    [Flags]
    public enum ActivityFlags
    {
        GrantReadUriPermission = 0x1, ExcludeFromRecents = 0x800000, ClearTop = 0x4000000, NewTask = 0x10000000, SingleTop = 0x20000000, NoHistory = 0x40000000
    }

    public sealed class ComponentName : Java.Lang.Object
    {
        public ComponentName(string pkg, string cls)
        {
            PackageName = pkg;
            ClassName = cls;
        }

        public string PackageName { get; }
        public string ClassName { get; }
        public override string ToString() => PackageName + "/" + ClassName;
    }

    public class Intent : Java.Lang.Object, IParcelable
    {
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionSend = "android.intent.action.SEND";
        public const string ActionSendMultiple = "android.intent.action.SEND_MULTIPLE";
        public const string ActionChooser = "android.intent.action.CHOOSER";
        public const string CategoryDefault = "android.intent.category.DEFAULT";
        public const string CategoryLauncher = "android.intent.category.LAUNCHER";
        public const string ExtraText = "android.intent.extra.TEXT";
        public const string ExtraStream = "android.intent.extra.STREAM";
        public const string ExtraAllowMultiple = "android.intent.extra.ALLOW_MULTIPLE";
        public const string ExtraIntent = "android.intent.extra.INTENT";
        public const string ExtraTitle = "android.intent.extra.TITLE";

        private Bundle _extras;

        public Intent() { }

        public Intent(string action) => Action = action;

        public Intent(string action, Net.Uri uri) : this(action) => Data = uri;

        public Intent(Context packageContext, Type type) => SetClass(packageContext, type);

        public Intent(string action, Net.Uri uri, Context packageContext, Type type) : this(packageContext, type)
        {
            Action = action;
            Data = uri;
        }

        public Intent(Intent o)
        {
            (Action, Data, Type, Flags, Package, Component, ComponentType) = (o.Action, o.Data, o.Type, o.Flags, o.Package, o.Component, o.ComponentType);
            Categories = new List<string>(o.Categories);
            _extras = o.Extras;
        }

        public virtual string Action { get; private set; }
        public virtual Net.Uri Data { get; private set; }
        public virtual string DataString => Data?.ToString();
        public virtual string Type { get; private set; }
        public virtual ActivityFlags Flags { get; private set; }
        public virtual string Package { get; private set; }
        public virtual ComponentName Component { get; private set; }
        /// <summary>
        /// This starts as an empty list, whereas Android's getCategories gives null for an intent
        /// without categories.
        /// </summary>
        public ICollection<string> Categories { get; private set; } = new List<string>();

        /// <summary>The activity class an explicit intent names (stand-in only; Phone.Deliver starts it).</summary>
        public Type ComponentType { get; private set; }

        /// <summary>A copy of the extras, or null when there are none, as on Android.</summary>
        public virtual Bundle Extras => _extras == null ? null : new Bundle(_extras);

        public virtual Intent SetAction(string action) => this.With(_ => Action = action);

        /// <summary>Clears the type, as Android's setData does (and SetType clears the data).</summary>
        public virtual Intent SetData(Net.Uri data) => this.With(_ => (Data, Type) = (data, null));

        public virtual Intent SetType(string type) => this.With(_ => (Data, Type) = (null, type));
        public virtual Intent SetFlags(ActivityFlags flags) => this.With(_ => Flags = flags);
        public virtual Intent AddFlags(ActivityFlags flags) => this.With(_ => Flags |= flags);
        public virtual Intent AddCategory(string category) => this.With(_ => Categories.Add(category));
        public virtual Intent SetPackage(string packageName) => this.With(_ => Package = packageName);
        public virtual Intent SetComponent(ComponentName component) => this.With(_ => Component = component);
        public virtual Intent PutExtra(string name, string value) => this.With(_ => Put().PutString(name, value));
        public virtual Intent PutExtra(string name, bool value) => this.With(_ => Put().PutBoolean(name, value));
        public virtual Intent PutExtra(string name, int value) => this.With(_ => Put().PutInt(name, value));
        public virtual Intent PutExtra(string name, IParcelable value) => this.With(_ => Put().PutParcelable(name, value));
        public virtual Intent PutParcelableArrayListExtra(string name, IList<IParcelable> value) => this.With(_ => Put().PutParcelableArrayList(name, value));
        public virtual bool HasExtra(string name) => _extras?.ContainsKey(name) ?? false;
        public virtual string GetStringExtra(string name) => _extras?.GetString(name);
        public virtual Java.Lang.Object GetParcelableExtra(string name) => _extras?.GetParcelable(name);

        public virtual Intent SetClass(Context packageContext, Type type) => this.With(_ =>
        {
            // Without an Activity Name, the class part here is the .NET full type name.
            // Xamarin.Android registers such an activity under a generated Java name instead.
            Component = new ComponentName(packageContext?.PackageName ?? Phone.PackageName, type.GetCustomAttribute<ActivityAttribute>()?.Name ?? type.FullName);
            ComponentType = type;
        });

        /// <summary>Wraps <paramref name="target"/> in a chooser intent, which carries it in ExtraIntent.</summary>
        public static Intent CreateChooser(Intent target, string title) => new Intent(ActionChooser).PutExtra(ExtraIntent, target).PutExtra(ExtraTitle, title);

        public override string ToString()
        {
            var parts = new[]
            {
                Action == null ? null : "act=" + Action,
                Categories.Count == 0 ? null : "cat=[" + string.Join(",", Categories) + "]",
                Data == null ? null : "dat=" + Data,
                Type == null ? null : "typ=" + Type,
                Flags == 0 ? null : "flg=0x" + ((int)Flags).ToString("x"),
                Package == null ? null : "pkg=" + Package,
                Component == null ? null : "cmp=" + Component,
                _extras == null ? null : "extras=" + _extras
            };
            return "Intent { " + string.Join(" ", parts.Where(p => p != null)) + " }";
        }

        private Bundle Put() => _extras ?? (_extras = new Bundle());
    }

    public class ActivityNotFoundException : Util.AndroidRuntimeException
    {
        public ActivityNotFoundException(string name) : base(name) { }
    }

    public class ClipboardManager : Java.Lang.Object
    {
        internal static readonly ClipboardManager Instance = new ClipboardManager();

        public virtual string Text
        {
            get => Phone.ClipboardText;
            set => Phone.ClipboardText = value;
        }
    }

    public sealed class ContentValues : Java.Lang.Object
    {
        internal readonly Dictionary<string, object> Values = new Dictionary<string, object>();

        public void Put(string key, string value) => Values[key] = value;
        /// <summary>
        /// An int is stored as a long, so Values never holds an int here. Android's ContentValues
        /// keeps it as an Integer.
        /// </summary>
        public void Put(string key, int value) => Values[key] = (long)value;
        public void Put(string key, long value) => Values[key] = value;
        public void Clear() => Values.Clear();
    }

    public class ContentUris : Java.Lang.Object
    {
        public static Net.Uri WithAppendedId(Net.Uri contentUri, long id) => Net.Uri.WithAppendedPath(contentUri, id.ToString());
    }

    public enum DialogButtonType
    {
        Neutral = -3, Negative = -2, Positive = -1
    }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which) => Which = which;

        public int Which { get; }
    }

    public class DialogKeyEventArgs : EventArgs
    {
        public DialogKeyEventArgs(Views.Keycode keyCode) => KeyCode = keyCode;

        public Views.Keycode KeyCode { get; }
        public bool Handled { get; set; }
    }
}

namespace Android.Content.Res
{
    /// <summary>Opens the app's assets, the files in Phone.AssetsDir.</summary>
    public sealed class AssetManager : Java.Lang.Object
    {
        internal static readonly AssetManager Instance = new AssetManager();

        public System.IO.Stream Open(string fileName)
        {
            var path = System.IO.Path.Combine(Phone.AssetsDir, fileName);
            return System.IO.File.Exists(path) ? System.IO.File.OpenRead(path) : throw new Java.IO.FileNotFoundException(fileName);
        }
    }

    /// <summary>A string resource comes back as the name the app's Resource.String class gives its id, or as the
    /// value Phone.StringResources holds for that name.</summary>
    public class Resources : Java.Lang.Object
    {
        internal static readonly Resources Instance = new Resources();
        internal readonly Theme AppTheme = new Theme();
        private static Dictionary<int, string> _stringNames;

        private static readonly string[] SystemBars = { "status_bar_height", "navigation_bar_height", "navigation_bar_width" };

        /// <summary>
        /// The size is always 1080 by 2220 px, with only the density taken from Phone, whereas
        /// Android reports the real display.
        /// </summary>
        public virtual Util.DisplayMetrics DisplayMetrics => new Util.DisplayMetrics { Density = Phone.Density, WidthPixels = 1080, HeightPixels = 2220 };

        /// <summary>Knows the framework's system bar sizes (android:dimen/status_bar_height, navigation_bar_height,
        /// navigation_bar_width); 0 for any other name.</summary>
        public int GetIdentifier(string name, string defType, string defPackage) =>
            defType == "dimen" && defPackage == "android" && SystemBars.Contains(name) ? 0x01050000 + Array.IndexOf(SystemBars, name) : 0;

        /// <summary>24 dp for the status bar, 48 dp for the navigation bar.</summary>
        public int GetDimensionPixelSize(int id) =>
            id >= 0x01050000 && id < 0x01050000 + SystemBars.Length ? (int)Math.Round((id == 0x01050000 ? 24 : 48) * Phone.Density) : throw new NotFoundException("Resource ID #0x" + id.ToString("x"));

        public string GetString(int id)
        {
            _stringNames = _stringNames ?? AppDomain.CurrentDomain.GetAssemblies()
                .SelectMany(a => a.IsDynamic ? Type.EmptyTypes : a.GetExportedTypes())
                .Where(t => t.Name == "String" && t.DeclaringType?.Name == "Resource")
                .SelectMany(t => t.GetFields().Where(f => f.IsStatic && f.FieldType == typeof(int)))
                .GroupBy(f => (int)f.GetValue(null))
                .ToDictionary(g => g.Key, g => g.First().Name);

            var name = _stringNames.TryGetValue(id, out var found) ? found : throw new NotFoundException("String resource ID #0x" + id.ToString("x"));
            return Phone.StringResources.TryGetValue(name, out var value) ? value : name;
        }

        public class NotFoundException : Util.AndroidRuntimeException
        {
            public NotFoundException(string message) : base(message) { }
        }

        public class Theme : Java.Lang.Object
        {
            /// <summary>Resolves an attribute to itself as the resource id.</summary>
            public bool ResolveAttribute(int resid, Util.TypedValue outValue, bool resolveRefs)
            {
                outValue.ResourceId = resid;
                return true;
            }
        }
    }
}

namespace Android.Content.PM
{
    public enum Permission
    {
        Denied = -1, Granted = 0
    }

    [Flags]
    public enum ConfigChanges
    {
        Orientation = 0x80, ScreenSize = 0x400
    }

    public enum LaunchMode
    {
        Multiple = 0, SingleTop = 1, SingleTask = 2, SingleInstance = 3
    }

    [Flags]
    public enum PackageInfoFlags
    {
        MetaData = 0x80
    }

    public class PackageInfo : Java.Lang.Object
    {
        public string PackageName { get; set; }
        public string VersionName { get; set; }
        public long LongVersionCode { get; set; }
    }

    /// <summary>Knows this app and the apps in Phone.InstalledApps.</summary>
    public class PackageManager : Java.Lang.Object
    {
        internal static readonly PackageManager Instance = new PackageManager();

        public virtual PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            if (!Phone.IsInstalled(packageName))
            {
                throw new NameNotFoundException(packageName);
            }

            var own = packageName == Phone.PackageName;
            // Any installed app other than this one reports version name 1.0 and code 1 here.
            // Android gives each package's own version.
            return new PackageInfo { PackageName = packageName, VersionName = own ? Phone.AppVersionName : "1.0", LongVersionCode = own ? Phone.AppVersionCode : 1 };
        }

        /// <summary>
        /// The launch component is assumed to be the package name plus .MainActivity. Android
        /// resolves the launcher activity the app actually declares.
        /// </summary>
        public virtual Intent GetLaunchIntentForPackage(string packageName) => !Phone.IsInstalled(packageName) ? null
            : new Intent(Intent.ActionMain).AddCategory(Intent.CategoryLauncher).SetPackage(packageName).SetComponent(new ComponentName(packageName, packageName + ".MainActivity"));

        public class NameNotFoundException : Util.AndroidException
        {
            public NameNotFoundException(string name) : base(name) { }
        }
    }

    public sealed class ShortcutInfo : Java.Lang.Object
    {
        public string Id { get; private set; }
        public string ShortLabel { get; private set; }
        public string LongLabel { get; private set; }
        public Intent Intent { get; private set; }
        public Graphics.Drawables.Icon Icon { get; private set; }

        public class Builder : Java.Lang.Object
        {
            private readonly ShortcutInfo _info = new ShortcutInfo();

            public Builder(Context context, string id) => _info.Id = id;

            public Builder SetShortLabel(string shortLabel) => this.With(_ => _info.ShortLabel = shortLabel);
            public Builder SetLongLabel(string longLabel) => this.With(_ => _info.LongLabel = longLabel);
            public Builder SetIcon(Graphics.Drawables.Icon icon) => this.With(_ => _info.Icon = icon);
            public Builder SetIntent(Intent intent) => this.With(_ => _info.Intent = intent);
            public ShortcutInfo Build() => _info.Intent != null && !string.IsNullOrEmpty(_info.ShortLabel) ? _info : throw new Java.Lang.RuntimeException("Shortcut must have an intent and a short label");
        }
    }

    /// <summary>Keeps the dynamic shortcuts in Phone.Shortcuts.</summary>
    public sealed class ShortcutManager : Java.Lang.Object
    {
        internal static readonly ShortcutManager Instance = new ShortcutManager();

        public void RemoveAllDynamicShortcuts() => Phone.ShortcutList.Clear();

        /// <summary>
        /// This always replaces the list and returns true here. Android returns false when the app
        /// is rate-limited and throws when the list exceeds the maximum shortcut count per
        /// activity.
        /// </summary>
        public bool SetDynamicShortcuts(IList<ShortcutInfo> shortcutInfoList)
        {
            Phone.ShortcutList.Clear();
            Phone.ShortcutList.AddRange(shortcutInfoList);
            return true;
        }
    }
}
