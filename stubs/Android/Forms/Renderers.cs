// Stands in for the renderer and effect bases of Xamarin.Forms.Platform.Android (+ .AppCompat): SetElement fires
// OnElementChanged and forwards the element's property changes to OnElementPropertyChanged, effects attach to
// the renderer, native controls are stand-in Android views. Nothing is drawn or measured.
using System;
using System.ComponentModel;
using AndroidStandIn;
using AContext = Android.Content.Context;
using AImageView = Android.Widget.ImageView;
using AView = Android.Views.View;
using AViewGroup = Android.Views.ViewGroup;

namespace Xamarin.Forms.Platform.Android
{
    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement) => (OldElement, NewElement) = (oldElement, newElement);

        public TElement OldElement { get; }
        public TElement NewElement { get; }
    }

    public interface IVisualElementRenderer : IRegisterable, IDisposable
    {
        VisualElement Element { get; }
        AView View { get; }
        void SetElement(VisualElement element);
    }

    /// <summary>Renderers whose native view is a control they hold (stand-in only).</summary>
    internal interface INativeControlHolder
    {
        AView NativeControl { get; }
    }

    public abstract class VisualElementRenderer<TElement> : AViewGroup, IVisualElementRenderer, IEffectControlProvider where TElement : VisualElement
    {
        protected VisualElementRenderer(AContext context) : base(context) { }

        public TElement Element { get; private set; }
        VisualElement IVisualElementRenderer.Element => Element;
        public AView View => this;
        protected bool AutoPackage { get; set; } = true;

        void IVisualElementRenderer.SetElement(VisualElement element) => SetElement((TElement)element);

        /// <summary>Moves the renderer to <paramref name="element"/>: OnElementChanged, then the effects attach.</summary>
        public void SetElement(TElement element)
        {
            var oldElement = Element;

            if (oldElement != null)
            {
                oldElement.PropertyChanged -= OnPropertyChanged;
                ((IElementController)oldElement).EffectControlProvider = null;
            }

            Element = element;

            if (element != null)
            {
                element.PropertyChanged += OnPropertyChanged;
            }

            OnElementChanged(new ElementChangedEventArgs<TElement>(oldElement, element));

            if (element != null)
            {
                ((IElementController)element).EffectControlProvider = this;
            }
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e) { }
        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e) { }
        protected virtual Size MinimumSize() => new Size();

        void IEffectControlProvider.RegisterEffect(Effect effect)
        {
            if (effect is PlatformEffect platformEffect)
            {
                OnRegisterEffect(platformEffect);
            }
        }

        protected virtual void OnRegisterEffect(PlatformEffect effect)
        {
            effect.SetContainer(this);
            effect.SetControl(this);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && Element != null)
            {
                Element.PropertyChanged -= OnPropertyChanged;
                FormsPlatform.Forget(Element, this);
            }

            base.Dispose(disposing);
        }

        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e) => OnElementPropertyChanged(sender, e);
    }

    public abstract class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView>, INativeControlHolder where TView : View where TNativeView : AView
    {
        protected ViewRenderer(AContext context) : base(context) { }

        public TNativeView Control { get; private set; }
        AView INativeControlHolder.NativeControl => Control;

        protected virtual TNativeView CreateNativeControl() => default;

        protected void SetNativeControl(TNativeView control)
        {
            RemoveView(Control);
            Control = control;

            if (control != null)
            {
                AddView(control);
            }
        }

        protected override void OnRegisterEffect(PlatformEffect effect)
        {
            base.OnRegisterEffect(effect);
            effect.SetControl(Control);
        }
    }

    public class ImageRenderer : ViewRenderer<Image, AImageView>
    {
        public ImageRenderer(AContext context) : base(context) { }

        protected override AImageView CreateNativeControl() => new AImageView(Context);

        /// <summary>
        /// Only the native control is made here. The Image's Source is never loaded into it, while
        /// Xamarin.Forms' ImageRenderer loads it and follows its changes.
        /// </summary>
        protected override void OnElementChanged(ElementChangedEventArgs<Image> e)
        {
            base.OnElementChanged(e);

            if (Control == null && e.NewElement != null)
            {
                SetNativeControl(CreateNativeControl());
            }
        }
    }

    /// <summary>What the stand-in gives an element that has effects but no registered renderer, so the effects
    /// attach to a control of the kind Android would use.</summary>
    internal sealed class EffectHostRenderer : ViewRenderer<View, AView>
    {
        public EffectHostRenderer(AContext context) : base(context) { }

        protected override void OnElementChanged(ElementChangedEventArgs<View> e)
        {
            if (Control == null)
            {
                SetNativeControl(e.NewElement is InputView || e.NewElement is SearchBar ? new global::Android.Widget.EditText(Context)
                    : e.NewElement is Label ? new global::Android.Widget.TextView(Context)
                    : e.NewElement is Image ? new AImageView(Context) : new AView(Context));
            }
        }
    }

    public class CellRenderer : IRegisterable
    {
        public AView GetCell(Cell item, AView convertView, AViewGroup parent, AContext context) => GetCellCore(item, convertView, parent, context);

        /// <summary>
        /// Always an empty layout here, and ViewCellRenderer inherits it. Xamarin.Forms builds a
        /// view that shows the cell, and for a ViewCell that view is its View's renderer.
        /// </summary>
        protected virtual AView GetCellCore(Cell item, AView convertView, AViewGroup parent, AContext context) => new global::Android.Widget.AbsoluteLayout(context);
    }

    public class ViewCellRenderer : CellRenderer
    {
    }

    public abstract class PlatformEffect : PlatformEffect<AViewGroup, AView>
    {
    }

    public static class ColorExtensions
    {
        public static global::Android.Graphics.Color ToAndroid(this Color self) =>
            global::Android.Graphics.Color.Argb((int)(self.A * 255), (int)(self.R * 255), (int)(self.G * 255), (int)(self.B * 255));
    }

    public static class ContextExtensions
    {
        public static float ToPixels(this AContext self, double dp) => (float)Math.Round(dp * Phone.Density);
    }

    public static class FontExtensions
    {
        /// <summary>
        /// The family name goes straight to Typeface.Create here. Xamarin.Forms also loads fonts
        /// named as asset or embedded font files.
        /// </summary>
        public static global::Android.Graphics.Typeface ToTypeface(this Font self) =>
            global::Android.Graphics.Typeface.Create(self.FontFamily, (global::Android.Graphics.TypefaceStyle)self.FontAttributes);
    }
}

namespace Xamarin.Forms.Platform.Android.AppCompat
{
    /// <summary>Holds a Toolbar whose TextView shows the current page's title.</summary>
    public class NavigationPageRenderer : VisualElementRenderer<NavigationPage>
    {
        private readonly global::Android.Widget.TextView _title;

        public NavigationPageRenderer(AContext context) : base(context)
        {
            _title = new global::Android.Widget.TextView(context);
        }

        protected override void OnElementChanged(ElementChangedEventArgs<NavigationPage> e)
        {
            if (ChildCount == 0)
            {
                var toolbar = new AndroidX.AppCompat.Widget.Toolbar(Context);
                toolbar.AddView(_title);
                AddView(toolbar);
            }

            _title.Text = e.NewElement?.CurrentPage?.Title;
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e) => _title.Text = Element?.CurrentPage?.Title;
    }
}
