// Stands in for Mono.Android's Android.Views, Android.Widget, Android.Graphics, Android.Animation and Android.Text:
// views keep their state (children, text, click listener, layout parameters) but draw nothing; toasts land in
// Phone.Toasts; BitmapFactory reads image headers; Html.FromHtml gives the text.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Android.Content;
using AndroidStandIn;

namespace Android
{
    public sealed class Manifest : Java.Lang.Object
    {
        public sealed class Permission : Java.Lang.Object
        {
            public const string PostNotifications = "android.permission.POST_NOTIFICATIONS";
            public const string ReadExternalStorage = "android.permission.READ_EXTERNAL_STORAGE";
            public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
        }
    }

    public sealed class Resource
    {
        public sealed class Attribute
        {
            public const int ProgressBarStyleHorizontal = 16842872;
            public const int SelectableItemBackground = 16843534;
        }
    }
}

namespace Android.Service.Voice
{
    /// <summary>Only so that the namespace the app imports exists.</summary>
    public class VoiceInteractionService : App.Service
    {
    }
}

namespace Android.Views
{
    public enum Keycode
    {
        Back = 4
    }

    public enum WindowFeatures
    {
        ActionBar = 8
    }

    public enum ImportantForAutofill
    {
        Auto = 0, Yes = 1, No = 2
    }

    public class Window : Java.Lang.Object
    {
        internal Window() { }

        /// <summary>
        /// Always true in this stub; Android throws once content has been added to the window and
        /// returns false for a feature it cannot supply.
        /// </summary>
        public bool RequestFeature(WindowFeatures featureId) => true;
    }

    public class View : Java.Lang.Object
    {
        private IOnClickListener _clickListener;

        public View(Context context) => Context = context;

        public View(IntPtr javaReference, Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public Context Context { get; }
        public Content.Res.Resources Resources => Content.Res.Resources.Instance;
        public int Id { get; set; }
        /// <summary>
        /// Width and Height always stay 0 here because no layout pass ever runs; Android reports
        /// the laid-out size.
        /// </summary>
        public int Width { get; }
        public int Height { get; }
        public virtual Java.Lang.Object Tag { get; set; }
        public virtual float Rotation { get; set; }
        public virtual ViewGroup.LayoutParams LayoutParameters { get; set; }
        public virtual ImportantForAutofill ImportantForAutofill { get; set; }
        public string[] AutofillHints { get; private set; }
        public Graphics.Drawables.Drawable Background { get; private set; }
        public int BackgroundResource { get; private set; }

        public virtual void SetAutofillHints(params string[] autofillHints) => AutofillHints = autofillHints;
        public virtual void SetBackground(Graphics.Drawables.Drawable background) => Background = background;
        public virtual void SetBackgroundResource(int resid) => BackgroundResource = resid;
        public virtual void SetOnClickListener(IOnClickListener l) => _clickListener = l;
        protected virtual void OnDraw(Graphics.Canvas canvas) { }
        public T FindViewById<T>(int id) where T : View => (T)Find(id, typeof(T));

        /// <summary>Calls the click listener; false when there is none.</summary>
        public virtual bool PerformClick()
        {
            _clickListener?.OnClick(this);
            return _clickListener != null;
        }

        internal virtual View Find(int id, Type type) => Id == id && type.IsInstanceOfType(this) ? this : null;

        public interface IOnClickListener
        {
            void OnClick(View v);
        }
    }

    public abstract class ViewGroup : View
    {
        private readonly List<View> _children = new List<View>();

        protected ViewGroup(Context context) : base(context) { }

        public virtual int ChildCount => _children.Count;
        public virtual View GetChildAt(int index) => index >= 0 && index < _children.Count ? _children[index] : null;
        public virtual void RemoveView(View view) => _children.Remove(view);
        public virtual void OnViewAdded(View child) { }

        public virtual void AddView(View child)
        {
            _children.Add(child);
            OnViewAdded(child);
        }

        internal override View Find(int id, Type type) => base.Find(id, type) ?? _children.Select(c => c.Find(id, type)).FirstOrDefault(v => v != null);

        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;

            public LayoutParams(int width, int height) => (Width, Height) = (width, height);

            public int Width { get; }
            public int Height { get; }
        }
    }

    /// <summary>An inflated layout is an empty group that makes each child FindViewById asks for.</summary>
    public class LayoutInflater : Java.Lang.Object
    {
        private readonly Context _context;

        internal LayoutInflater(Context context) => _context = context;

        /// <summary>
        /// Returns a fresh unattached view whose Id is the layout resource, ignoring root; Android
        /// parses the layout and, given a non-null root, attaches the inflated views to it and
        /// returns the root.
        /// </summary>
        public virtual View Inflate(int resource, ViewGroup root) => new Inflated(_context) { Id = resource };

        private sealed class Inflated : ViewGroup
        {
            public Inflated(Context context) : base(context) { }

            internal override View Find(int id, Type type)
            {
                var found = base.Find(id, type);

                if (found == null)
                {
                    found = (View)Activator.CreateInstance(type, Context);
                    found.Id = id;
                    AddView(found);
                }

                return found;
            }
        }
    }
}

namespace Android.Views.Animations
{
    public class DecelerateInterpolator : Java.Lang.Object, Animation.ITimeInterpolator
    {
    }
}

namespace Android.Views.Autofill
{
    public sealed class AutofillManager : Java.Lang.Object
    {
        internal static readonly AutofillManager Instance = new AutofillManager();

        public void Commit() { }
    }
}

namespace Android.Animation
{
    public interface ITimeInterpolator
    {
    }

    public class ValueAnimator : Java.Lang.Object
    {
        /// <summary>
        /// Does nothing here; Android runs the animation over its duration.
        /// </summary>
        public virtual void Start() { }
        public virtual void Cancel() { }
        /// <summary>
        /// The interpolator is dropped here; Android uses it to shape the animation's progress.
        /// </summary>
        public virtual void SetInterpolator(ITimeInterpolator value) { }
    }

    /// <summary>Jumps to the last value when started.</summary>
    public sealed class ObjectAnimator : ValueAnimator
    {
        private object _target;
        private string _property;
        private int[] _values;

        public static ObjectAnimator OfInt(Java.Lang.Object target, string propertyName, params int[] values) => new ObjectAnimator { _target = target, _property = propertyName, _values = values };

        /// <summary>
        /// The duration is ignored here, since Start jumps straight to the last value; Android
        /// stores it and animates over that time.
        /// </summary>
        public ObjectAnimator SetDuration(long duration) => this;

        public override void Start() => _target.GetType().GetProperty(char.ToUpperInvariant(_property[0]) + _property.Substring(1))?.SetValue(_target, _values.Last());
    }
}

namespace Android.Widget
{
    using Android.Views;

    public class TextView : View
    {
        public TextView(Context context) : base(context) { }

        public string Text { get; set; }
        public virtual Graphics.Typeface Typeface { get; set; }

        public void SetText(string text, BufferType type) => Text = text;
        /// <summary>
        /// The style argument is ignored and the typeface is kept as given; Android derives a bold
        /// or italic face from it.
        /// </summary>
        public virtual void SetTypeface(Graphics.Typeface tf, Graphics.TypefaceStyle style) => Typeface = tf;

        public enum BufferType
        {
            Normal = 0
        }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context) { }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context) { }
    }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context) { }
    }

    public class ProgressBar : View
    {
        /// <summary>
        /// The attribute set and default style are ignored, so a horizontal style changes nothing
        /// here; Android applies them when it builds the bar.
        /// </summary>
        public ProgressBar(Context context, Util.IAttributeSet attrs, int defStyleAttr) : base(context) { }

        public virtual bool Indeterminate { get; set; }
        public virtual int Max { get; set; } = 100;
        public virtual int Progress { get; set; }
        public virtual Graphics.Drawables.Drawable ProgressDrawable { get; set; }
    }

    public class AbsoluteLayout : ViewGroup
    {
        public AbsoluteLayout(Context context) : base(context) { }

        public new class LayoutParams : ViewGroup.LayoutParams
        {
            /// <summary>
            /// x and y are dropped in this stub; Android keeps them as the child's position.
            /// </summary>
            public LayoutParams(int width, int height, int x, int y) : base(width, height) { }
        }
    }

    public interface IListAdapter
    {
        int Count { get; }
        View GetView(int position, View convertView, ViewGroup parent);
        long GetItemId(int position);
    }

    public abstract class BaseAdapter : Java.Lang.Object, IListAdapter
    {
        protected BaseAdapter() { }

        protected BaseAdapter(IntPtr javaReference, Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public abstract int Count { get; }
        public abstract View GetView(int position, View convertView, ViewGroup parent);
        public abstract long GetItemId(int position);
    }

    public abstract class BaseAdapter<T> : BaseAdapter
    {
        protected BaseAdapter() { }

        protected BaseAdapter(IntPtr handle, Runtime.JniHandleOwnership transfer) : base(handle, transfer) { }

        public abstract T this[int position] { get; }
    }

    public abstract class AdapterView : ViewGroup
    {
        protected AdapterView(Context context) : base(context) { }

        public interface IOnItemClickListener
        {
            void OnItemClick(AdapterView parent, View view, int position, long id);
        }
    }

    public enum ToastLength
    {
        Short = 0, Long = 1
    }

    /// <summary>Shown toasts land in Phone.Toasts.</summary>
    public class Toast : Java.Lang.Object
    {
        private string _text;

        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast { _text = text };

        /// <summary>
        /// Does nothing here, so a cancelled toast's text stays in Phone.ToastList; Android hides
        /// the toast.
        /// </summary>
        public virtual void Cancel() { }

        public virtual void Show()
        {
            lock (Phone.ToastList)
            {
                Phone.ToastList.Add(_text);
            }
        }
    }
}

namespace Android.Graphics
{
    public struct Color
    {
        private readonly int _argb;

        private Color(int argb) => _argb = argb;

        public static Color Argb(int a, int r, int g, int b) => new Color((a << 24) | (r << 16) | (g << 8) | b);
        public static implicit operator int(Color c) => c._argb;
    }

    public enum TypefaceStyle
    {
        Normal = 0, Bold = 1, Italic = 2
    }

    public class Typeface : Java.Lang.Object
    {
        private Typeface(string family) => Family = family;

        public string Family { get; }
        /// <summary>
        /// The style is ignored and only the family name is kept; Android returns a face in that
        /// style.
        /// </summary>
        public static Typeface Create(string familyName, TypefaceStyle style) => new Typeface(familyName);
    }

    public class Rect : Java.Lang.Object
    {
    }

    public class Canvas : Java.Lang.Object
    {
        public virtual void DrawCircle(float cx, float cy, float radius, Paint paint) { }
    }

    public class Paint : Java.Lang.Object
    {
        public bool AntiAlias { get; set; }
        public Color Color { get; set; }
        public float StrokeWidth { get; set; }
        /// <summary>
        /// The style is not kept anywhere in this stub; Android stores it for drawing.
        /// </summary>
        public void SetStyle(Style style) { }

        public sealed class Style : Java.Lang.Object
        {
            public static Style Fill { get; } = new Style();
            public static Style Stroke { get; } = new Style();
        }
    }

    /// <summary>A bitmap keeps its encoded bytes; nothing is decoded into pixels.</summary>
    public sealed class Bitmap : Java.Lang.Object
    {
        internal Bitmap(byte[] data) => Data = data;

        internal byte[] Data { get; }

        /// <summary>A valid 1x1 grey JPEG, for frames and resources the stand-in cannot decode.</summary>
        internal static Bitmap Placeholder() => new Bitmap(Convert.FromBase64String("/9j/4AAQSkZJRgABAQEASABIAAD/2wBDAP//////////////////////////////////////////////////////////////////////////////////////wgALCAABAAEBAREA/8QAFBABAAAAAAAAAAAAAAAAAAAAAP/aAAgBAQABPxD/2Q=="));

        /// <summary>Writes the bitmap's bytes as they are (neither format nor quality is applied).</summary>
        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            stream.Write(Data, 0, Data.Length);
            return true;
        }

        /// <summary>
        /// Does nothing here, and the bitmap's bytes stay usable; Android frees the pixels and the
        /// bitmap can no longer be drawn.
        /// </summary>
        public void Recycle() { }

        public sealed class CompressFormat : Java.Lang.Object
        {
            public static CompressFormat Jpeg { get; } = new CompressFormat();
        }
    }

    public class BitmapFactory : Java.Lang.Object
    {
        public static Bitmap DecodeResource(Content.Res.Resources res, int id) => Bitmap.Placeholder();

        /// <summary>Recognises JPEG, PNG, GIF, WebP and BMP by their first bytes; with InJustDecodeBounds only the
        /// options are filled, as on Android. Anything else gives null.</summary>
        public static Bitmap DecodeStream(Stream @is, Rect outPadding, Options opts)
        {
            var buffer = new MemoryStream();
            @is.CopyTo(buffer);
            var d = buffer.ToArray();
            var head = d.Length >= 12 ? BitConverter.ToString(d, 0, 12) : string.Empty;
            var mime = head.StartsWith("FF-D8") ? "image/jpeg" : head.StartsWith("89-50-4E-47") ? "image/png" : head.StartsWith("47-49-46") ? "image/gif"
                : head.StartsWith("42-4D") ? "image/bmp" : head.StartsWith("52-49-46-46") && head.EndsWith("57-45-42-50") ? "image/webp" : null;

            if (opts != null)
            {
                // Only the MIME type is filled in this stub; Android also fills in the image's
                // width and height.
                opts.OutMimeType = mime;
            }

            return mime == null || (opts?.InJustDecodeBounds ?? false) ? null : new Bitmap(d);
        }

        public static Bitmap DecodeByteArray(byte[] data, int offset, int length) => DecodeStream(new MemoryStream(data, offset, length), null, null);

        public class Options : Java.Lang.Object
        {
            public bool InJustDecodeBounds { get; set; }
            public string OutMimeType { get; set; }
        }
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable : Java.Lang.Object
    {
        internal Drawable() { }
    }

    public class BitmapDrawable : Drawable
    {
        public BitmapDrawable(Bitmap bitmap) => Bitmap = bitmap;

        public Bitmap Bitmap { get; }
    }

    public sealed class Icon : Java.Lang.Object
    {
        /// <summary>
        /// The context and resource id are ignored, and the icon carries nothing; Android's icon
        /// refers to that resource.
        /// </summary>
        public static Icon CreateWithResource(Context context, int resId) => new Icon();
    }
}

namespace Android.Text
{
    public interface ISpanned : Java.Lang.ICharSequence
    {
    }

    public enum FromHtmlOptions
    {
        ModeLegacy = 0
    }

    public class SpannableString : Java.Lang.Object, ISpanned
    {
        private readonly string _text;

        public SpannableString(Java.Lang.ICharSequence source) => _text = source?.ToString() ?? string.Empty;

        public int Length() => _text.Length;
        public char CharAt(int index) => _text[index];
        public override string ToString() => _text;
    }

    /// <summary>Gives the text of the HTML: line breaks for br and paragraph ends, tags dropped, entities decoded.</summary>
    public class Html : Java.Lang.Object
    {
        public static ISpanned FromHtml(string source) => FromHtml(source, FromHtmlOptions.ModeLegacy);

        public static ISpanned FromHtml(string source, FromHtmlOptions flags)
        {
            // Each br and each closing p gives one line break here, while Android's legacy mode
            // puts a blank line between paragraphs. All styling is dropped, whereas Android keeps
            // it as spans.
            var text = Regex.Replace(Regex.Replace(source ?? string.Empty, @"\s+", " "), @"\s*(<br\s*/?>|</p>)\s*", "\n", RegexOptions.IgnoreCase);
            return new SpannableString(new Java.Lang.String(WebUtility.HtmlDecode(Regex.Replace(text, "<[^>]*>", string.Empty)).Trim()));
        }
    }
}
