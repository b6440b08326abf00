// The phone program's screen: prints the shown page as text (page type and title; labels, entries, pickers,
// buttons, list items, the web page with its links; the open dialog; and, once, the toasts, notifications,
// activities the app started, scripts it ran in the web page and the launcher badge's count since the last
// command) and finds what a command names on it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using AndroidStandIn;
using Xamarin.Forms;
using AWebView = Android.Webkit.WebView;

namespace AndroidHost
{
    /// <summary>
    /// Print and the command methods share one walk, Descendants, which yields each element before
    /// its children and drops an invisible element with everything under it; Children opens list
    /// headers and cells, and builds item views from the templates of ItemsView and carousels, each
    /// bound to its item. Print heads the text with the last page and, when several are open, the
    /// chain of page types, where a NavigationPage stands for its stack and a page it shows is not
    /// repeated. The five seen counters hold state between calls, so AppendNew writes only entries
    /// past the last count and starts from zero when a list shrank: 3 toasts after 5 prints all 3.
    /// Tap, Type and Pick act on the first element matched through PhoneHost.Matches and report
    /// whether one was found; Tap puts buttons ahead of the other elements, tries toolbar items
    /// last, and throws HostException for a disabled button.
    /// </summary>
    internal sealed class ScreenPrinter
    {
        private int _toastsSeen, _startedSeen, _notificationsSeen, _scriptsSeen, _badgeSeen;

        public string Print(IReadOnlyList<Page> pages, AWebView webView)
        {
            var text = new StringBuilder();
            var page = pages.LastOrDefault();

            var stack = pages
                .Where(p => !pages.OfType<NavigationPage>().Any(n => n.CurrentPage == p))
                .SelectMany(p => p is NavigationPage navigation ? navigation.Navigation.NavigationStack : new[] { p })
                .ToList();

            text.AppendLine(page == null
                ? "== (no page)"
                : $"== {page.GetType().Name} \"{page.Title}\"" + (stack.Count > 1 ? "   [" + string.Join(" > ", stack.Select(p => p.GetType().Name)) + "]" : string.Empty));

            foreach (var item in page is NavigationPage ? Enumerable.Empty<ToolbarItem>() : page?.ToolbarItems ?? Enumerable.Empty<ToolbarItem>())
            {
                text.AppendLine("  toolbar: " + item.Text);
            }

            foreach (var element in Descendants(page))
            {
                var line = Describe(element, webView);

                if (line != null)
                {
                    text.AppendLine("  " + line);
                }
            }

            if (Phone.OpenDialog != null)
            {
                text.AppendLine($"dialog: {Phone.OpenDialogTitle} | {Phone.OpenDialogMessage} | " + string.Join(" ", Phone.OpenDialogButtons.Select(b => "[" + b + "]")));
            }

            if (Phone.OpenPopup != null)
            {
                text.AppendLine("menu: " + string.Join(" ", Phone.PopupItems.Select(i => "[" + i + "]")));
            }

            if (Phone.BadgeCount != _badgeSeen)
            {
                text.AppendLine("badge: " + (_badgeSeen = Phone.BadgeCount));
            }

            AppendNew(text, "toast", Phone.Toasts, ref _toastsSeen, t => t);
            AppendNew(text, "notification", Phone.Notifications, ref _notificationsSeen, n => n.Title + " | " + n.Text);
            AppendNew(text, "started", Phone.StartedActivities, ref _startedSeen, s => s.Target.ToString());
            AppendNew(text, "script", webView == null ? new string[0] : Phone.GetScripts(webView), ref _scriptsSeen, s => s);

            return text.ToString();
        }

        /// <summary>
        /// The visible elements of the page, in order, with the cells of its lists and the pages of its carousels.
        /// </summary>
        public static IEnumerable<Element> Descendants(Element element)
        {
            if (element == null || element is VisualElement visual && !visual.IsVisible)
            {
                yield break;
            }

            yield return element;

            foreach (var child in Children(element))
            {
                foreach (var descendant in Descendants(child))
                {
                    yield return descendant;
                }
            }
        }

        public static IEnumerable<(string Text, string Href)> Links(string html) =>
            Regex.Matches(html ?? string.Empty, "<a\\s[^>]*href=\"([^\"]*)\"[^>]*>(.*?)</a>", RegexOptions.IgnoreCase | RegexOptions.Singleline)
                .Cast<Match>()
                .Select(m => (PlainText(m.Groups[2].Value), WebUtility.HtmlDecode(m.Groups[1].Value)));

        public bool Tap(Page page, string text)
        {
            // Buttons first: a button in a list's cell takes the tap before its row does.
            foreach (var element in Descendants(page).OrderBy(e => e is Button ? 0 : 1))
            {
                switch (element)
                {
                    case Button button when PhoneHost.Matches(button.Text, text):
                        if (!button.IsEnabled)
                        {
                            throw new HostException("\"" + text + "\" is disabled");
                        }
                        button.SendClicked();
                        return true;
                    case ListView list:
                        var cells = list.TemplatedItems.ToList();
                        var index = cells.FindIndex(c => CellText(c).Any(t => PhoneHost.Matches(t, text)));
                        if (index >= 0)
                        {
                            list.NotifyRowTapped(index, cells[index]);
                            return true;
                        }
                        break;
                    case View view when HasTap(view) && Texts(view).Any(t => PhoneHost.Matches(t, text)):
                        foreach (var gesture in view.GestureRecognizers.OfType<TapGestureRecognizer>())
                        {
                            gesture.SendTapped(view);
                        }
                        return true;
                }
            }

            var toolbarItem = page?.ToolbarItems.FirstOrDefault(i => PhoneHost.Matches(i.Text, text));
            ((IMenuItemController)toolbarItem)?.Activate();

            return toolbarItem != null;
        }

        public bool Type(Page page, string field, string text)
        {
            var entry = Descendants(page).OfType<InputView>().FirstOrDefault(e => PhoneHost.Matches(e.Placeholder, field));

            if (entry == null)
            {
                return false;
            }

            entry.Text = text;
            return true;
        }

        public bool Pick(Page page, string title, string item)
        {
            var picker = Descendants(page).OfType<Picker>().FirstOrDefault(p => PhoneHost.Matches(p.Title, title));
            var index = picker == null ? -1 : Enumerable.Range(0, picker.Items.Count).FirstOrDefault(i => PhoneHost.Matches(picker.Items[i], item), -1);

            if (index >= 0)
            {
                picker.SelectedIndex = index;
            }

            return index >= 0;
        }

        /// <summary>
        /// As pulling the page's list down.
        /// </summary>
        public bool Refresh(Page page)
        {
            var list = Descendants(page).FirstOrDefault(e => e is ListView l && l.IsPullToRefreshEnabled || e is RefreshView);

            switch (list)
            {
                case ListView listView:
                    listView.SendRefreshing();
                    listView.IsRefreshing = true;
                    return true;
                case RefreshView refreshView:
                    refreshView.IsRefreshing = true;
                    return true;
                default:
                    return false;
            }
        }

        private static IEnumerable<Element> Children(Element element)
        {
            switch (element)
            {
                case NavigationPage _:
                    return Enumerable.Empty<Element>();
                case ListView list:
                    return new[] { list.HeaderElement }.Where(h => h != null).Concat(list.TemplatedItems.Cast<Element>());
                case ViewCell cell:
                    return new[] { cell.View };
                case ItemsView items:
                    return Realize(items.ItemsSource, items.ItemTemplate, items);
                case CarouselView.FormsPlugin.Abstractions.CarouselViewControl carousel:
                    return Realize(carousel.ItemsSource, carousel.ItemTemplate, carousel);
                default:
                    return element.LogicalChildren;
            }
        }

        /// <summary>
        /// The views a templated list makes for its items, as the platform would.
        /// </summary>
        private static IEnumerable<Element> Realize(IEnumerable items, DataTemplate template, BindableObject container)
        {
            foreach (var item in items ?? Enumerable.Empty<object>())
            {
                var chosen = template is DataTemplateSelector selector ? selector.SelectTemplate(item, container) : template;

                if (chosen?.CreateContent() is Element view)
                {
                    view.BindingContext = item;
                    yield return view is ViewCell cell ? cell.View : view;
                }
            }
        }

        private static string Describe(Element element, AWebView webView)
        {
            switch (element)
            {
                case Label label when !string.IsNullOrWhiteSpace(LabelText(label)):
                    return "label: " + LabelText(label).Replace(Environment.NewLine, " / ").Replace("\n", " / ")
                        + (HasTap(label) ? "  (tap)" : string.Empty);
                case Button button when !string.IsNullOrWhiteSpace(button.Text):
                    return "button: " + button.Text + (button.IsEnabled ? string.Empty : "  (disabled)");
                case Entry entry:
                    return $"entry: {entry.Placeholder} = " + (entry.IsPassword && !string.IsNullOrEmpty(entry.Text) ? new string('*', entry.Text.Length) : entry.Text);
                case Editor editor:
                    return $"editor: {editor.Placeholder} = {editor.Text}";
                case Picker picker:
                    return $"picker: {picker.Title} = " + (picker.SelectedIndex >= 0 ? picker.Items[picker.SelectedIndex] : string.Empty);
                case Switch toggle:
                    return "switch: " + (toggle.IsToggled ? "on" : "off");
                case ActivityIndicator indicator when indicator.IsRunning:
                    return "busy";
                case ProgressBar bar:
                    return $"progress: {bar.Progress:P0}";
                case TextCell cell:
                    return "item: " + cell.Text + (string.IsNullOrEmpty(cell.Detail) ? string.Empty : " | " + cell.Detail);
                case GardaRia.Screens.Shared.PopupImage _:
                    return "menu: \u22ef";
                case GardaRia.Screens.Shared.ExtendedWebView _ when webView != null:
                    var html = Phone.GetHtml(webView) ?? string.Empty;
                    var links = Links(html).Select(l => $"\n    link: {l.Text} -> {l.Href}");
                    var fields = Regex.Matches(html, "<input[^>]*name=\"([^\"]*)\"", RegexOptions.IgnoreCase).Cast<Match>().Select(m => m.Groups[1].Value).ToList();
                    var body = PlainText(Regex.Replace(html, "<title>.*?</title>|<nav>.*?</nav>|<a\\s.*?</a>", " ", RegexOptions.IgnoreCase | RegexOptions.Singleline));
                    return $"web: {webView.Url} \"{webView.Title}\""
                        + (body.Length == 0 ? string.Empty : "\n    text: " + body)
                        + (fields.Count == 0 ? string.Empty : "\n    form: " + string.Join(", ", fields))
                        + string.Concat(links);
                default:
                    return null;
            }
        }

        private static void AppendNew<T>(StringBuilder text, string kind, IReadOnlyList<T> items, ref int seen, Func<T, string> describe)
        {
            seen = items.Count < seen ? 0 : seen;

            foreach (var item in items.Skip(seen))
            {
                text.AppendLine(kind + ": " + describe(item));
            }

            seen = items.Count;
        }

        private static IEnumerable<string> CellText(Cell cell) =>
            cell is TextCell textCell ? new[] { textCell.Text } : cell is ViewCell viewCell ? Texts(viewCell.View) : Enumerable.Empty<string>();

        public static IEnumerable<string> Texts(Element element) =>
            Descendants(element).Select(e => e is Label l ? LabelText(l) : (e as Button)?.Text).Where(t => t != null);

        private static string LabelText(Label label) => label.Text ?? label.FormattedText?.ToString();

        private static bool HasTap(View view) => view.GestureRecognizers.OfType<TapGestureRecognizer>().Any();

        private static string PlainText(string html) =>
            Regex.Replace(WebUtility.HtmlDecode(Regex.Replace(html, "<[^>]+>", " ")), "\\s+", " ").Trim();
    }
}
