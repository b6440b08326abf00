// Stands in for the page-showing part of Xamarin.Forms.Platform.Android: finds the shown pages (the top modal
// page, else MainPage, down through NavigationPage, TabbedPage and FlyoutPage to the current page), sends
// Appearing and Disappearing as pages come and go, and gives each element of the shown page whose type has an
// [ExportRenderer] or [ExportCell] registration (or that carries effects) its renderer. It looks again, on the
// main thread, when MainPage, the modal stack, a current page, a page's content or a list's items change.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using AndroidStandIn;
using Xamarin.Forms.Internals;
using AActivity = Android.App.Activity;
using AView = Android.Views.View;

namespace Xamarin.Forms.Platform.Android
{
    internal sealed class FormsPlatform : IDisposable
    {
        private static readonly BindableProperty RendererProperty = BindableProperty.CreateAttached("Renderer", typeof(object), typeof(FormsPlatform), null);
        private static readonly Dictionary<Element, object> Renderers = new Dictionary<Element, object>();
        private static readonly string[] PageChanges = { "CurrentPage", "Detail", "Flyout", "Content", "ItemsSource", "ItemTemplate", "IsGroupingEnabled" };

        private readonly AActivity _activity;
        private readonly Application _application;
        private readonly List<Action> _unsubscribe = new List<Action>();
        private List<Page> _shown = new List<Page>();
        private bool _scheduled, _disposed;

        public FormsPlatform(AActivity activity, Application application)
        {
            _activity = activity;
            _application = application;
            _application.PropertyChanged += OnApplicationChanged;
            _application.ModalPushed += OnModalChanged;
            _application.ModalPopped += OnModalChanged;
            Schedule();
        }

        /// <summary>The shown pages, from the root (top modal page or MainPage) to the current page.</summary>
        public IReadOnlyList<Page> ShownPages => _shown;

        private Page Root => _application.NavigationProxy.ModalStack.LastOrDefault() ?? _application.MainPage;

        /// <summary>The renderer (an IVisualElementRenderer or a CellRenderer) made for the element, if any.</summary>
        public static object GetRenderer(Element element)
        {
            lock (Renderers)
            {
                return element != null && Renderers.TryGetValue(element, out var renderer) ? renderer : null;
            }
        }

        public static AView GetNativeView(Element element) => GetRenderer(element) switch
        {
            INativeControlHolder holder => holder.NativeControl,
            IVisualElementRenderer renderer => renderer.View,
            _ => null
        };

        internal static void Forget(Element element, object renderer)
        {
            lock (Renderers)
            {
                if (GetRenderer(element) == renderer)
                {
                    Renderers.Remove(element);
                }
            }
        }

        /// <summary>As Xamarin.Forms: the root page decides; a modal page that does not handle it pops itself.</summary>
        public bool SendBackButtonPressed() => Root?.SendBackButtonPressed() ?? false;

        public void Dispose()
        {
            _disposed = true;
            _application.PropertyChanged -= OnApplicationChanged;
            _application.ModalPushed -= OnModalChanged;
            _application.ModalPopped -= OnModalChanged;
            Unsubscribe();
        }

        /// <summary>Looks again on the main thread, once for any number of changes before then.</summary>
        private void Schedule()
        {
            if (!_scheduled && !_disposed)
            {
                _scheduled = true;
                MainThread.Post(Refresh);
            }
        }

        private void Refresh()
        {
            _scheduled = false;

            if (_disposed)
            {
                return;
            }

            var shown = new List<Page>();

            for (var page = Root; page != null; page = page is FlyoutPage flyout ? flyout.Detail : (page as IPageContainer<Page>)?.CurrentPage)
            {
                shown.Add(page);
            }

            var old = _shown;
            _shown = shown;
            Unsubscribe();
            old.Except(shown).Reverse().ToList().ForEach(p => p.SendDisappearing());
            // As a page with its renderer: what it held back until then (e.g. DisplayAlert) goes out.
            shown.ForEach(p => p.IsPlatformEnabled = true);
            shown.Except(old).ToList().ForEach(p => p.SendAppearing());

            var elements = shown.Concat(shown.Count == 0 ? new Element[0] : Walk(shown.Last()))
                .Concat(shown.OfType<FlyoutPage>().Where(f => f.Flyout != null).SelectMany(f => new Element[] { f.Flyout }.Concat(Walk(f.Flyout))));
            shown.ForEach(p => Watch(p, page => page.DescendantAdded += Added, page => page.DescendantAdded -= Added));
            elements.Distinct().ToList().ForEach(Attach);
            DisposeDetached();
        }

        /// <summary>Every element under <paramref name="root"/>, with the cells a ListView makes from its items.</summary>
        private IEnumerable<Element> Walk(Element root)
        {
            var children = ((IElementController)root).LogicalChildren.Where(c => !(c is Cell && root is ListView)).ToList();

            if (root is ListView list)
            {
                var items = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
                Watch(list, l => items.CollectionChanged += Changed, l => items.CollectionChanged -= Changed);
                children.InsertRange(0, list.IsGroupingEnabled
                    ? Enumerable.Range(0, items.Count).SelectMany(i => new[] { items.GetGroup(i).HeaderContent }.Concat(items.GetGroup(i))).Where(c => c != null)
                    : items);
            }

            return children.SelectMany(c => new[] { c }.Concat(Walk(c)));
        }

        private void Attach(Element element)
        {
            if (GetRenderer(element) != null)
            {
                return;
            }

            var type = Registrar.Registered.GetHandlerType(element.GetType());

            if (element is Cell cell && type != null && typeof(CellRenderer).IsAssignableFrom(type))
            {
                var cellRenderer = (CellRenderer)Activator.CreateInstance(type);
                Remember(cell, cellRenderer);
                cellRenderer.GetCell(cell, null, null, _activity);
                return;
            }

            if (!(element is VisualElement visual))
            {
                return;
            }

            if (type == null || !typeof(IVisualElementRenderer).IsAssignableFrom(type))
            {
                type = visual is View && visual.Effects.Count > 0 ? typeof(EffectHostRenderer) : null;
            }

            if (type == null)
            {
                return;
            }

            var renderer = (IVisualElementRenderer)Activator.CreateInstance(type, _activity);
            Remember(visual, renderer);
            renderer.SetElement(visual);
            visual.SetValue(RendererProperty, renderer);
        }

        private static void Remember(Element element, object renderer)
        {
            lock (Renderers)
            {
                Renderers[element] = renderer;
            }
        }

        /// <summary>Disposes the renderers of elements that are on no page the application still holds.</summary>
        private void DisposeDetached()
        {
            var pages = new HashSet<Page>();
            var open = _application.NavigationProxy.ModalStack.Append(_application.MainPage).Where(p => p != null).ToList();

            for (var i = 0; i < open.Count; i++)
            {
                if (pages.Add(open[i]))
                {
                    open.AddRange(((IElementController)open[i]).LogicalChildren.OfType<Page>());
                }
            }

            List<KeyValuePair<Element, object>> detached;

            lock (Renderers)
            {
                detached = Renderers.Where(r => !pages.Contains(PageOf(r.Key))).ToList();
                detached.ForEach(r => Renderers.Remove(r.Key));
            }

            detached.ForEach(r => (r.Value as IDisposable)?.Dispose());
        }

        private static Page PageOf(Element element) => element == null || element is Page ? (Page)element : PageOf(element.Parent);

        private void Watch<T>(T target, Action<T> subscribe, Action<T> unsubscribe) where T : Element
        {
            subscribe(target);
            target.PropertyChanged += Changed;
            _unsubscribe.Add(() =>
            {
                unsubscribe(target);
                target.PropertyChanged -= Changed;
            });
        }

        private void Unsubscribe()
        {
            _unsubscribe.ForEach(u => u());
            _unsubscribe.Clear();
        }

        private void Changed(object sender, PropertyChangedEventArgs e)
        {
            if (PageChanges.Contains(e.PropertyName))
            {
                Schedule();
            }
        }

        private void Changed(object sender, NotifyCollectionChangedEventArgs e) => Schedule();
        private void Added(object sender, ElementEventArgs e) => Schedule();
        private void OnModalChanged(object sender, EventArgs e) => Schedule();

        private void OnApplicationChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Application.MainPage))
            {
                Schedule();
            }
        }
    }
}
